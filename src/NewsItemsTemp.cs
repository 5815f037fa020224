/*
 * Shows the three newest RSS news entries in an immediate-mode GUI panel and loads the feed on a
 * background thread. Start launches a thread that waits two seconds, fetches the feed and swaps in
 * the new list under a lock. OnGUI reads the list under the same lock on every GUI pass and shows
 * a waiting message until more than two items exist.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Threading;
using System;
using NordaTo;


public class NewsItemsTemp : MonoBehaviour
{
    private List<RSSReader.item> items = new List<RSSReader.item>();

    /// <summary>
    /// Guards `items`, because the reader thread replaces it while OnGUI reads it on the main
    /// thread.
    /// </summary>
    private readonly object itemsLock = new object();

    protected void Start()
    {
        string url = "https://portal.example/rss";

        new Thread(NewsItemsReader).Start(url);
    }

    protected void OnGUI()
    {
        RectTransform rect = (RectTransform)transform;

        // The area is offset to x 110, y 110 and sized from this RectTransform's sizeDelta less 20
        // on each axis.
        GUILayout.BeginArea(new Rect(110, 60 + 50, rect.sizeDelta.x - 20, rect.sizeDelta.y - 20));
        GUILayout.BeginVertical(GUILayout.ExpandWidth(true));
        GUILayout.Label("<b>Latest News</b>");
        GUILayout.Space(5);

        lock (itemsLock)
        {
            // At least three items are needed, because exactly indices 0 to 2 are shown; with two
            // or fewer the waiting text stays.
            if (items.Count > 2)
            {
                GUILayout.Label($"<color='#AAAAAA'>{DateTime.Parse(items[0].pubDate).ToString("f")}</color> {items[0].title}");
                GUILayout.Label($"<color='#AAAAAA'>{DateTime.Parse(items[1].pubDate).ToString("f")}</color> {items[1].title}");
                GUILayout.Label($"<color='#AAAAAA'>{DateTime.Parse(items[2].pubDate).ToString("f")}</color> {items[2].title}");
            }
            else
            {
                GUILayout.Label("<color='#AAAAAA'>Fetching, please wait...</color>");
            }
        }

        GUILayout.EndVertical();
        GUILayout.EndArea();
    }

    private void NewsItemsReader(object url)
    {
        Thread.Sleep(2000);

        RSSReader reader = new RSSReader((string)url);

        List<RSSReader.item> fetched = reader.GetRSSItems();

        lock (itemsLock)
        {
            // Replaces the whole list reference, so OnGUI never sees a list that is only partly
            // filled.
            items = fetched;

            Debug.Log("LOBBY fetch RSS done");
        }
    }
}
