/*
 * Resolves remote resource URIs to files in a local cache directory, downloading through the
 * sibling DownloadManager when needed. Initialize must succeed before GetResourceURI, IsCached or
 * the hit lookup run, or they throw. GetResourceURI first waits out any pending download of the
 * same URI, then looks for cached files named "{id}.{version}.{ext}", where the id is a SHA-256
 * hex of the absolute URI. It then picks a local path or the original URI from the cached and
 * online flags, and optionally queues and awaits a download to that path. The Cleanup overloads
 * prune that directory afterwards, either by age within each resource or by total size.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using com.jalbero.jm.net;
using UnityEngine;
using UnityEngine.Networking;


namespace com.jalbero.jm.unity.resource
{
    /// <summary>
    /// The attribute makes Unity add a DownloadManager to the same GameObject, so the GetComponent
    /// call in Awake can find one.
    /// </summary>
    [RequireComponent(typeof(DownloadManager))]
    public class ResourceCache2 : MonoBehaviour, Initializable
    {
        /// <summary>
        /// Callbacks for one GetResourceURI call; progress can arrive both while a pending download
        /// is awaited and during a newly queued one.
        /// </summary>
        public interface ResourceCacheListener
        {
            void OnDownloadQueued(Uri uri, long dltotal);
            void OnDownloadProgress(Uri uri, long dltotal, long dlnow);
            void OnDownloadFailed(Uri uri);
            void OnDownloadCompleted(Uri uri);
        }

        public class WebResourceInfo
        {
            public string? Version { get; private set; }
            public long Size { get; private set; }

            /// <summary>
            /// Size falls back to 0 when Content-Length is absent, since "0" is parsed instead; a
            /// non-numeric header makes long.Parse throw.
            /// </summary>
            public WebResourceInfo(UnityWebRequest r)
            {
                if (r == null) throw new ArgumentException();

                Version = r.GetResponseHeader(HTTP_HEADER_ETAG);
                Size = long.Parse(r.GetResponseHeader(HTTP_HEADER_CONTENT_LENGTH) ?? "0");
            }
        }


        /// <summary>
        /// Set only by a successful Initialize; the cache lookups check it and throw
        /// InvalidOperationException while it is false.
        /// </summary>
        [SerializeField] private bool initialized;
        [SerializeField] private bool online;
        [SerializeField] private bool alwaysFetch;
        /// <summary>
        /// Stored as a full path once Initialize succeeds; every cache file name is built under it.
        /// </summary>
        [SerializeField] private string? cacheDir;
        private DownloadManager? downloadManager;

        public ResourceCache2(): base()
        {
            initialized = false;
        }

        protected void Awake()
        {
            // Awake runs before GetResourceURI can use the manager, which it dereferences without
            // a null check.
            downloadManager = GetComponent<DownloadManager>();
        }

        /// <summary>
        /// Runs at most once successfully; an empty path or a failed directory creation returns
        /// silently and leaves the instance uninitialized for a later retry.
        /// </summary>
        public void Initialize(string cacheDir)
        { 
            if (initialized)
            {
                return;
            }
            if (cacheDir == null || cacheDir == "")
            {
                return;
            }
            if (!Directory.Exists(cacheDir))
            {
                try
                {
                    Directory.CreateDirectory(cacheDir);
                } catch (Exception)
                {
                    return;
                }
            }
            this.cacheDir = Path.GetFullPath(cacheDir);

            initialized = true;
        }

        public bool IsInitialized()
        { 
            return initialized;
        }

        public void SetOnline(bool online)
        {
            this.online = online;
        }

        public bool IsOnline()
        {
            return online;
        }

        public void SetAlwaysFetching(bool alwaysFetch)
        {
            this.alwaysFetch = alwaysFetch;
        }

        public bool IsAlwaysFetching()
        {
            return alwaysFetch;
        }


        /// <summary>
        /// Returns the original URI for file URIs, for paths without an extension, for a failed
        /// pending or new download, and when offline with no cached copy. Otherwise it returns a
        /// local file URI.
        /// </summary>
        public async Awaitable<Uri?> GetResourceURI(Uri uri, string? token, ResourceCacheListener? listener = null)
        {
            Debug.Log($"RESOURCECACHE ({Path.GetFileName(uri.ToString())}) GetResourceURI starting");

            if (!initialized)
            {
                throw new InvalidOperationException();
            }

            // If it's a file: URI, we don't need to download it.
            if (uri.IsFile)
            {
                return uri;
            }

            // If we can't cache it, we don't know how to manage it.
            if (!IsCacheable(uri))
            {
                Debug.Log($"################ {uri}");
                Debug.Log($"RESOURCECACHE ({Path.GetFileName(uri.ToString())}) Not cacheable, using original uri");
                return uri;
            }

            Debug.Log($"RESOURCECACHE ({Path.GetFileName(uri.ToString())}) Waiting for any pending download to complete");
            // Waits for any download already running for this URI, so two callers don't fetch the
            // same resource at once.
            if (! await downloadManager.AwaitDownload(uri, (listener == null)? null: (dl, t, n) =>
            {
                listener.OnDownloadProgress(uri, t, n);
            }))
            {
                Debug.Log($"RESOURCECACHE ({Path.GetFileName(uri.ToString())}) Awaited download failed, using original URI");
                return uri;
            }
            Debug.Log($"RESOURCECACHE ({Path.GetFileName(uri.ToString())}) Done waiting");

            string ext = GetResourceExtension(uri);

            string resourceId = GetResourceId(uri);
            string[] hits = GetHits(resourceId, ext);
            bool cached = hits.Length > 0;

            string resourceVersionId;
            long resourceCachedSize;
            Uri resourceUri;
            bool mustFetch;
            // Cached and online builds the path from the fixed version id that
            // GetResourceVersionId returns for null. Offline with a hit uses the found file as is.
            if (cached && online)
            {
                var fi = new FileInfo(hits[0]);
                long localSize = fi.Length;

                resourceVersionId = GetResourceVersionId(null);
                resourceCachedSize = localSize;
                resourceUri = new Uri($"{cacheDir}/{resourceId}.{resourceVersionId}.{ext}");
                mustFetch = false;
                Debug.Log($"RESOURCECACHE ({Path.GetFileName(uri.ToString())}) +cached +online, must fetch={mustFetch}");
            }
            else if (online)
            {
                resourceVersionId = GetResourceVersionId(null);
                resourceCachedSize = 0;
                resourceUri = new Uri($"{cacheDir}/{resourceId}.{resourceVersionId}.{ext}");
                mustFetch = true;
                Debug.Log($"RESOURCECACHE ({Path.GetFileName(uri.ToString())}) -cached +online, must fetch={mustFetch}");
            }
            else if (cached)
            {
                resourceVersionId = null;
                resourceCachedSize = 0;
                resourceUri = new Uri(hits[0] ?? "");
                mustFetch = false;
                Debug.Log($"RESOURCECACHE ({Path.GetFileName(uri.ToString())}) +cached -online, must fetch={mustFetch}");
            }
            else // !cached && !online
            {
                resourceVersionId = null;
                resourceCachedSize = 0;
                resourceUri = uri;
                mustFetch = false;
                Debug.Log($"RESOURCECACHE ({Path.GetFileName(uri.ToString())}) -cached -online, must fetch={mustFetch}");
            }

            Debug.Log($"RESOURCECACHE ({Path.GetFileName(uri.ToString())}) URI={resourceUri}");

            // If a fetch is needed or always requested, fetch
            if (mustFetch || alwaysFetch)
            {
                Debug.Log($"RESOURCECACHE ({Path.GetFileName(uri.ToString())}) Queueing download to {resourceUri.LocalPath}");
                // The download target is the local path of the chosen URI, which is the same file
                // the method returns.
                var download = new Download(uri, resourceUri.LocalPath);

                if (listener != null)
                {
                    download.AddProgressEventHandler((dl, t, n) =>
                    {
                        listener.OnDownloadProgress(uri, t, n);
                    });
                }

                downloadManager.QueueDownload(download);
                // The dltotal argument here carries the size of the cached file, or 0 when there
                // is no cached copy.
                listener?.OnDownloadQueued(uri, resourceCachedSize);

                if (! await downloadManager.AwaitDownload(download))
                {
                    Debug.Log($"RESOURCECACHE ({Path.GetFileName(uri.ToString())}) Download failed, using original URI");
                    listener?.OnDownloadFailed(uri);
                    return uri;
                }

                // If the file is still missing after a reported success, the method waits three
                // seconds once and then returns the path whether or not it exists.
                if (!File.Exists(resourceUri.LocalPath))
                {
                    Debug.LogWarning($"RESOURCECACHE ({Path.GetFileName(uri.ToString())}) Download unwaitable, delaying");
                    await Task.Delay(3000);
                }

                Debug.Log($"RESOURCECACHE ({Path.GetFileName(uri.ToString())}) Done downloading");
                listener?.OnDownloadCompleted(uri);
            }

            return resourceUri;
        }

        /// <summary>
        /// Groups files by the name part before the first dot, which is the resource id, and keeps
        /// only the most recently written file of each group. With keepLatest false every file is
        /// deleted.
        /// </summary>
        public void Cleanup(bool keepLatest = true)
        {
            foreach (var resource in new DirectoryInfo(cacheDir).GetFiles().GroupBy(f => f.Name.Split('.')[0]))
            {
                foreach (var file in resource.OrderByDescending(f => f.LastWriteTimeUtc).Skip(keepLatest ? 1 : 0))
                {
                    file.Delete();
                }
            }
        }


        /// <summary>
        /// Deletes oldest files first until the total fits. For example, with sizes 40, 30 and 50
        /// (oldest first) and maxSize 60, the total of 120 drops to 80 and then to 50, so the
        /// newest file stays.
        /// </summary>
        public void Cleanup(long maxSize)
        {
            var files = new DirectoryInfo(cacheDir).GetFiles().OrderBy(f => f.LastWriteTimeUtc).ToList();
            long size = files.Sum(f => f.Length);
            for (int i = 0; i < files.Count && size > maxSize; i++)
            {
                size -= files[i].Length;
                files[i].Delete();
            }
        }


        public bool IsCacheable(Uri uri)
        {
            if (uri == null) throw new ArgumentException();

            return Path.HasExtension(uri.AbsolutePath);
        }


        public bool IsCached(Uri uri)
        {
            if (!initialized)
            {
                throw new InvalidOperationException();
            }

            string ext = GetResourceExtension(uri);
            string resourceId = GetResourceId(uri);
            string[] hits = GetHits(resourceId, ext);
            return hits.Length != 0;
        }


        protected string[] GetHits(string? resourceId, string? resourceExtension)
        {
            if (!initialized)
            {
                throw new InvalidOperationException();
            }
            
            // The middle wildcard matches any version id, so a hit is found whatever version was
            // stored.
            return Directory.GetFiles(cacheDir, $"{resourceId}.*.{resourceExtension}", SearchOption.TopDirectoryOnly);
        }


        /// <summary>
        /// A null version maps to the fixed ZERO_HASH string; any other version maps to the
        /// lowercase hex SHA-256 of its UTF-8 bytes.
        /// </summary>
        protected string GetResourceVersionId(string? version)
        {
            if (version == null) return ZERO_HASH;
            return ToHexString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(version)));
        }


        protected async Awaitable<string?> GetResourceVersionIdAsync(Uri uri, string? token)
        {
            if (uri == null) throw new ArgumentException();

            string? version = await GetEtagAsync(uri, token);
            return GetResourceVersionId(version);
        }


        /// <summary>
        /// Returns null when the HEAD request fails or the response has no ETag header.
        /// </summary>
        protected static async Awaitable<string?> GetEtagAsync(Uri uri, string? token)
        {
            var info = await GetResourceInfoAsync(uri, token);
            return info?.Version;
        }


        /// <summary>
        /// A failed request and a missing Content-Length both give 0, so callers can't tell them
        /// apart.
        /// </summary>
        protected static async Awaitable<long> GetResourceSizeAsync(Uri uri, string? token)
        {
            var info = await GetResourceInfoAsync(uri, token);
            return info?.Size ?? 0;
        }


        /// <summary>
        /// Sends a HEAD request, so only headers are transferred; exceptions and non-success
        /// results both yield null, and the using declaration disposes the request on every path.
        /// </summary>
        protected static async Awaitable<WebResourceInfo?> GetResourceInfoAsync(Uri uri, string? token)
        {
            if (uri == null) throw new ArgumentException();

            using UnityWebRequest request = UnityWebRequest.Head(uri);
            try
            {
                await request.SendWebRequest();
            }
            catch (Exception)
            {
                return null;
            }

            if (request.result != UnityWebRequest.Result.Success)
            {
                Debug.Log($"RESOURCE_CACHE GetResourceInfoAsync failed, {request.responseCode}, {uri}");
                return null;
            }

            return new WebResourceInfo(request);
        }


        protected string GetResourceExtension(Uri uri)
        {
            if (uri == null) throw new ArgumentException();

            // Only the last extension is kept without its dot, so "/a.tar.gz" gives "gz"; an
            // extensionless path gives null.
            string ext = Path.GetExtension(uri.AbsolutePath);
            if (ext == "") return null;
            return ext.Trim('.');
        }


        protected string GetResourceId(Uri uri)
        {
            if (uri == null) throw new ArgumentException();

            // Hashes the full absolute URI including its query, so "?x=1" and "?x=2" map to
            // different 64-character ids.
            return ToHexString(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(uri.AbsoluteUri)));
        }


        /// <summary>
        /// Emits two hex digits per byte, so bytes 0x0A and 0xFF give "0aff", or "0AFF" when caps
        /// is true; a null array returns null.
        /// </summary>
        public static string? ToHexString(byte[]? bytes, bool caps = false)
        {
            if (bytes == null)
            {
                return null;
            }
            else
            {
                var sb = new StringBuilder(bytes.Length * 2);
                foreach (byte b in bytes)
                {
                    sb.Append(b.ToString($"{(caps ? 'X' : 'x')}2"));
                }
                return sb.ToString();
            }
        }


        private static readonly string HTTP_HEADER_ETAG = "Etag";
        private static readonly string HTTP_HEADER_CONTENT_LENGTH = "Content-Length";
        private static readonly string ZERO_HASH = "5df6e0e2761352d61dc8dd142fbb14f979317a3e05e2c2294de2c6a82a06c7a7";
    }
}
