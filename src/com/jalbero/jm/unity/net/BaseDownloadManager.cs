/*
 * A Unity component that puts a FIFO queue in front of a BaseDownloader supplied by a subclass.
 * QueueDownload adds a Download unless its URI is already queued or active. Update then starts at
 * most one queued item per frame while the downloader's active count is below maxDownloads,
 * pushing the speed limit first. The AwaitDownload overloads poll until the Download leaves the
 * queue and then hand off to the downloader's own AwaitDownload. GenericDownloadManager supplies
 * its downloader through a one-time Initialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using UnityEngine;
using com.jalbero.jm.net;

namespace com.jalbero.jm.unity.net
{
    public abstract class BaseDownloadManager : MonoBehaviour, Initializable, DownloadManager
    {
        public abstract bool IsInitialized();
        protected abstract BaseDownloader GetDownloader();

        /// <summary>
        /// A Download whose URI is already queued or active is dropped without notice. Callers
        /// should use GetDownload(uri) to get the object that will actually run.
        /// </summary>
        public void QueueDownload(Download download)
        {
            if (!IsInitialized())
            {
                throw new System.InvalidOperationException();
            }

            if (!IsDownloading(download.uri))
            {
                queued.Enqueue(download);
            }
        }

        public bool IsDownloading(Uri uri)
        {
            return GetDownload(uri) != null;
        }

        /// <summary>
        /// Searches the queue linearly first, then the downloader's active map. Returns null if
        /// neither holds the URI.
        /// </summary>
        public Download GetDownload(Uri uri)
        {
            foreach (var download in queued)
            {
                if (download.uri.Equals(uri))
                {
                    return download;
                }
            }

            return GetDownloader().GetDownload(uri);
        }

        public async Task<bool> AwaitDownload(Download download, int timeout = 0, CancellationToken cancellationToken = default)
        {
            if (!IsInitialized())
            {
                throw new System.InvalidOperationException();
            }

            return await AwaitDownloadImpl(download, timeout, cancellationToken);
        }

        /// <summary>
        /// Finds the Download by URI, queued or active, so the caller needs no reference to it. If
        /// nothing matches, download stays null and AwaitDownloadImpl reports true. The progress
        /// handler is added to an existing Download, and repeated calls keep stacking handlers on
        /// it.
        /// </summary>
        public async Task<bool> AwaitDownload(Uri uri, Download.ProgressEventHandler progressEventHandler, int timeout = 0, CancellationToken cancellationToken = default)
        {
            if (!IsInitialized())
            {
                throw new System.InvalidOperationException();
            }

            Debug.Log($"CURLDNLOADMGR ({Path.GetFileName(uri.ToString())}) Checking for queued download");

            Download download = null;
            foreach (var d in queued)
            {
                if (d.uri.Equals(uri))
                {
                    Debug.Log($"CURLDNLOADMGR ({Path.GetFileName(uri.ToString())}) Queued download found");
                    download = d;
                    break;
                }
            }

            if (download == null)
            {
                Debug.Log($"CURLDNLOADMGR ({Path.GetFileName(uri.ToString())}) Queued download not found, checking for active download");

                download = GetDownloader().GetDownload(uri);
                if (download != null)
                {
                    Debug.Log($"CURLDNLOADMGR ({Path.GetFileName(uri.ToString())}) Active download found");
                }
                else
                {
                    Debug.Log($"CURLDNLOADMGR ({Path.GetFileName(uri.ToString())}) Active download not found");
                }
            }

            if (download != null && progressEventHandler != null)
            {
                download.AddProgressEventHandler(progressEventHandler);
            }

            return await AwaitDownloadImpl(download, timeout, cancellationToken);
        }

        /// <summary>
        /// Only affects when Update starts the next item. A value of 0 or less means nothing queued
        /// is ever started.
        /// </summary>
        public void SetMaxConcurrentDownloads(int maxDownloads)
        {
            this.maxDownloads = maxDownloads;
        }

        /// <summary>
        /// Converts KB/s to bytes/s: 100 becomes 102,400. Update sets it again before each start.
        /// </summary>
        public void SetMaxSpeed(int maxSpeed)
        {
            this.maxSpeed = maxSpeed;
            GetDownloader().SetSpeedLimit(maxSpeed * 1024);
        }

        public bool IsBusy()
        {
            return queued.Count != 0 || GetDownloader().IsBusy();
        }

        /// <summary>
        /// Phase one polls every 500 ms, after an initial 500 ms delay, until the Download is no
        /// longer in the queue. Phase two waits on the downloader.
        /// </summary>
        protected async Task<bool> AwaitDownloadImpl(Download download, int timeout = 0, CancellationToken cancellationToken = default)
        {
            if (download == null)
            {
                return true;
            }

            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            Debug.Log($"CURLDNLOADMGR ({Path.GetFileName(download.uri.ToString())}) Awaiting queued download, if any");

            try
            {
                if (timeout != 0)
                {
                    cts.CancelAfter(timeout);
                }

                await Task.Delay(500, cts.Token);

                while (true)
                {
                    if (!queued.Contains(download))
                    {
                        Debug.Log($"CURLDNLOADMGR ({Path.GetFileName(download.uri.ToString())}) Queued download job moved to active downloads or removed");
                        break;
                    }

                    await Task.Delay(500, cts.Token);
                }
            }
            catch (TaskCanceledException)
            {
                return false;
            }

            if (timeout != 0)
            {
                cts.CancelAfter(timeout);
            }

            Debug.Log($"CURLDNLOADMGR ({Path.GetFileName(download.uri.ToString())}) Done awaiting queued download");
            Debug.Log($"CURLDNLOADMGR ({Path.GetFileName(download.uri.ToString())}) Awaiting active download, if any");

            // This gets the original timeout and token, not cts. The active phase therefore has
            // its own full timeout: with timeout 3000, the wait can last about 3 s in the queue
            // plus 3 s active.
            var result = await GetDownloader().AwaitDownload(download, timeout, cancellationToken);

            Debug.Log($"CURLDNLOADMGR ({Path.GetFileName(download.uri.ToString())}) Done awaiting active " +
                $"download, result={result}");

            return result;
        }

        /// <summary>
        /// Starts at most one download per frame. Peek is used, and Dequeue runs only after
        /// Download returns, so the item is always findable by URI: both CURL downloaders call
        /// StartDownload before their first await.
        /// </summary>
        protected void Update()
        {
            if (!IsInitialized())
            {
                return;
            }

            if (GetDownloader().GetDownloadCount() < maxDownloads)
            {
                if (queued.Count != 0)
                {
                    var download = queued.Peek();
                    Debug.Log($"CURLDNLOADMGR ({Path.GetFileName(download.uri.ToString())}) Starting " +
                        $"queued download, {queued.Count} left");
                    GetDownloader().SetSpeedLimit(maxSpeed * 1024);
                    GetDownloader().Download(download);
                    queued.Dequeue();
                }
            }
        }

        [SerializeField]
        [Tooltip("Maximum number of concurrent downloads")]
        private int maxDownloads;

        [SerializeField]
        [Tooltip("Maximum total bandwidth (KB/s)")]
        private int maxSpeed;

        /// <summary>
        /// FIFO order. Items leave only through Update.
        /// </summary>
        private readonly Queue<Download> queued = new();
    }

    /// <summary>
    /// Gets its downloader from Initialize. Until Initialize is called, every public entry point
    /// throws and Update does nothing.
    /// </summary>
    public class GenericDownloadManager : BaseDownloadManager
    {
        public override bool IsInitialized()
        {
            return initialized;
        }

        /// <summary>
        /// May be called only once. A second call throws InvalidOperationException.
        /// </summary>
        public void Initialize(BaseDownloader downloader)
        {
            if (initialized)
            {
                throw new System.InvalidOperationException();
            }

            this.downloader = downloader;
            this.initialized = true;
        }

        protected override BaseDownloader GetDownloader()
        {
            return downloader;
        }

        private bool initialized = false;
        private BaseDownloader downloader;
    }
}
