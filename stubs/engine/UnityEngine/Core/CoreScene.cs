// Stand-in for the Unity engine's SceneManager and Scene (UnityEngine.SceneManagement), written for this project's build; not the engine.

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal SceneData data;
        public string name => data?.name;
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => Engine.LoadScene(sceneName);
        public static Scene GetActiveScene() => new Scene { data = Engine.activeScene };
    }
}
