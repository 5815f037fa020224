// Host hooks of this project's Unity engine stand-in (UnityEngine): what the host example needs to play the engine's part; not an engine API.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineHost
    {
        // SceneManager.LoadScene(name) drops the old scene, runs build, then sends Awake/OnEnable to the new scene.
        public static void RegisterScene(string name, Action build) => Engine.scenes[name] = build;

        // A template that belongs to no scene and gets no messages; objects created inside build join it too.
        public static GameObject CreatePrefab(string name, Action<GameObject> build = null)
        {
            Engine.buildingTemplates++;
            try
            {
                var root = new GameObject(name);
                build?.Invoke(root);
                return root;
            }
            finally
            {
                Engine.buildingTemplates--;
            }
        }

        public static void Step() => Engine.Step();
        public static int Run(Func<bool> keepGoing = null) => Engine.Run(keepGoing, double.PositiveInfinity);
        public static void RunFor(double seconds) => Engine.Run(null, seconds);
        public static void Post(Action action) => Engine.context.Post(_ => action(), null);
        public static void NextFrame(Action action) => Engine.NextFrame(action);
        public static IEnumerable<GameObject> SceneRoots() => Engine.SceneRoots();
        public static void Reset() => Engine.Reset();
    }
}
