// Stand-in for the Unity engine's Debug (UnityEngine), written for this project's build; not the engine.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        static readonly object gate = new object();

        static void Write(string line)
        {
            lock (gate)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }

        public static void Log(object message) => Write(message?.ToString() ?? "Null");
        public static void LogWarning(object message) => Write("Warning: " + message);
        public static void LogError(object message) => Write("Error: " + message);
        public static void LogException(Exception exception) => Write("Exception: " + exception);
    }
}
