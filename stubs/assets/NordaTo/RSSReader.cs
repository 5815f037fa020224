// Stand-in for the NordaTo RSS reader asset (NordaTo), written for this project's build; not the asset.
// Fetches an RSS 2.0 feed over HTTP and reads its items; on failure it logs and returns an empty list.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Xml;
using UnityEngine;

namespace NordaTo
{
    public class RSSReader
    {
        public class item
        {
            public string title;
            public string link;
            public string description;
            public string pubDate;
        }

        private readonly string url;

        public RSSReader(string url)
        {
            this.url = url;
        }

        public List<item> GetRSSItems()
        {
            var items = new List<item>();
            try
            {
                using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
                var feed = new XmlDocument();
                feed.LoadXml(http.GetStringAsync(url).GetAwaiter().GetResult());
                foreach (XmlNode node in feed.SelectNodes("/rss/channel/item"))
                {
                    items.Add(new item
                    {
                        title = node["title"]?.InnerText,
                        link = node["link"]?.InnerText,
                        description = node["description"]?.InnerText,
                        pubDate = node["pubDate"]?.InnerText
                    });
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning($"RSS feed {url} could not be read: {e.Message}");
                items.Clear();
            }
            return items;
        }
    }
}
