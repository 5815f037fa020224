// Stand-in for the Unity engine's Time and Application (UnityEngine), written for this project's build; not the engine.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal static readonly Stopwatch clock = Stopwatch.StartNew();
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;
        public static int frameCount { get; internal set; }
    }

    public static class Application
    {
        internal static int? exitCode;
        public static int targetFrameRate { get; set; } = -1;
        public static void Quit(int exitCode) => Application.exitCode ??= exitCode;
    }
}
