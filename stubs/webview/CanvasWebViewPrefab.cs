// Stand-in for Vuplex 3D WebView's CanvasWebViewPrefab and IWebView (Vuplex.WebView), written for this project's
// build; not the library. A browser is not rebuilt: the web view keeps what was loaded (a file: URL's page is read
// from disk) for the host's screen dump.
using System;
using System.IO;
using UnityEngine;

namespace Vuplex.WebView
{
    public interface IWebView
    {
        bool IsInitialized { get; }
        string Url { get; }
        // What the page shows: the HTML given to LoadHtml, or a file: URL's file; null for other URLs.
        string Content { get; }
        void LoadHtml(string html);
        void LoadUrl(string url);
    }

    public class CanvasWebViewPrefab : MonoBehaviour
    {
        private class StandInWebView : IWebView
        {
            public bool IsInitialized { get; set; }
            public string Url { get; private set; }
            public string Content { get; private set; }

            public void LoadHtml(string html)
            {
                Url = null;
                Content = html;
            }

            public void LoadUrl(string url)
            {
                Url = url;
                Content = null;
                if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        Content = File.ReadAllText(new Uri(url).LocalPath);
                    }
                    catch (Exception e)
                    {
                        Debug.LogWarning($"Web view could not load {url}: {e.Message}");
                    }
                }
            }
        }

        private StandInWebView view;
        private int updates;

        public event EventHandler Initialized;

        public IWebView WebView => view;

        protected void Awake()
        {
            view = new StandInWebView();
        }

        // Start comes just before the first Update, so the second Update is the first frame after Start.
        protected void Update()
        {
            if (!view.IsInitialized && ++updates > 1)
            {
                view.IsInitialized = true;
                Initialized?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
