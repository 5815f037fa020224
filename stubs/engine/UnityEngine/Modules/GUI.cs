// Stand-in for the Unity engine's immediate-mode GUI (UnityEngine), written for this project's build; not the engine.
// Nothing is drawn: each OnGUI pass records its labels and buttons for the host's screen dump.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft,
        UpperCenter,
        UpperRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        LowerLeft,
        LowerCenter,
        LowerRight,
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(GUIStyle other) { alignment = other.alignment; }

        public TextAnchor alignment { get; set; }
    }

    public sealed class GUISkin : Object
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUI
    {
        static readonly List<(string kind, string text)> draws = new List<(string, string)>();
        static string pendingClick, click;

        static GUI()
        {
            Engine.GuiStarting += BeginPass;
            Engine.Resetting += () =>
            {
                lock (draws)
                {
                    draws.Clear();
                    pendingClick = click = null;
                }
            };
        }

        public static GUISkin skin { get; } = new GUISkin();

        // What the last OnGUI pass drew: ("label", text) and ("button", caption), in order.
        public static IReadOnlyList<(string kind, string text)> HostDraws
        {
            get { lock (draws) return draws.ToArray(); }
        }

        // The next OnGUI pass's button with this caption returns true.
        public static void HostClick(string caption)
        {
            lock (draws)
                pendingClick = caption;
        }

        static void BeginPass()
        {
            lock (draws)
            {
                draws.Clear();
                click = pendingClick;
                pendingClick = null;
            }
        }

        internal static void Record(string kind, string text)
        {
            lock (draws)
                draws.Add((kind, text));
        }

        public static void Label(Rect position, string text, GUIStyle style) => Record("label", text);

        public static bool Button(Rect position, string text)
        {
            Record("button", text);
            lock (draws)
            {
                if (click == null || click != text)
                    return false;
                click = null;
                return true;
            }
        }
    }

    public static class GUILayout
    {
        /// <summary>
        /// These layout calls keep no state and ignore their rects, spacing and options, whereas
        /// Unity places each control inside the areas and vertical groups they open.
        /// </summary>
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void Space(float pixels) { }
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
        public static void Label(string text, params GUILayoutOption[] options) => GUI.Record("label", text);
    }
}
