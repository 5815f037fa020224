// Stand-in for the ToastNotification asset, written for this project's build; not the asset.
// A toast is logged and stays in Shown for Duration seconds of game time, for the host's screen dump.
using System.Collections.Generic;
using UnityEngine;

public static class ToastNotification
{
    public const float Duration = 3f;

    public static readonly List<(string text, string type, float until)> Shown = new List<(string, string, float)>();

    public static void Show(string text, string type)
    {
        Debug.Log($"TOAST [{type}] {text}");
        lock (Shown)
        {
            Shown.Add((text, type, Time.time + Duration));
        }
    }

    public static List<string> Visible()
    {
        lock (Shown)
        {
            Shown.RemoveAll(t => t.until <= Time.time);
            return Shown.ConvertAll(t => $"[{t.type}] {t.text}");
        }
    }
}
