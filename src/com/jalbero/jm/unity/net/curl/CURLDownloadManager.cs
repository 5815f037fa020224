/*
 * Connects the download manager to libcurl through CurlUnity. CURLDownloadManager creates one of
 * two downloaders in Awake according to the serialized mode, and it always reports itself
 * initialized. Both downloaders wrap each Download in a CurlEasy job, map the job back to its
 * Download, and split the total speed limit equally across the active jobs. They forward progress
 * and completion to BaseDownloader. The Multi variant runs jobs on one shared CurlMulti and is
 * notified through a perform callback. The Async variant awaits PerformAsync and then calls the
 * same completion handler itself.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CurlUnity;
using System.IO;
using com.jalbero.jm.net;

namespace com.jalbero.jm.unity.net.curl
{
    [RequireComponent(typeof(CurlMultiUpdater))]
    public class CURLDownloadManager : BaseDownloadManager
    {
        protected enum Mode
        {
            Async,
            Multi
        };


        /// <summary>
        /// Unity calls Awake before the first Update, so the downloader exists before the base
        /// class's Update asks for it.
        /// </summary>
        protected void Awake()
        {
            switch (mode)
            {
                case Mode.Async:
                    downloader = new CURLDownloaderAsync();
                    break;

                case Mode.Multi:
                    downloader = new CURLDownloaderMulti();
                    break;
            }
        }

        public override bool IsInitialized()
        {
            return true;
        }

        protected override BaseDownloader GetDownloader()
        {
            return downloader;
        }

        [SerializeField]
        private Mode mode;

        private BaseDownloader downloader;
    }

    public class CURLDownloaderMulti : BaseDownloader
    {
        /// <summary>
        /// The shares come from integer division: 102,400 B/s over 3 jobs gives 34,133 each. They
        /// are recomputed whenever a job is added or removed, so the remaining jobs take over a
        /// finished job's share.
        /// </summary>
        protected void UpdateSpeedLimits()
        {
            if (jobs.Count != 0)
            {
                var speedLimit = GetSpeedLimit() / jobs.Count;

                foreach (var job in jobs.Keys)
                {
                    Debug.Log($"CURLDOWNLOADR ({Path.GetFileName(job.uri.ToString())}) Setting " +
                        $"speed limit {speedLimit}");
                    job.inSpeedLimit = speedLimit;
                }
            }
        }

        /// <summary>
        /// FAILONERROR makes libcurl treat an HTTP status of 400 or above as an error, so
        /// FinishDownload fails the Download and deletes its file. The job is mapped before the
        /// transfer starts, so callbacks can always resolve it.
        /// </summary>
        public override void Download(Download download)
        {
            var job = new CurlEasy(0);
            job.uri = download.uri;
            job.outputPath = download.path;
            job.performCallback = OnPerformCallback;
            job.progressCallback = OnProgressCallback;
            job.SetOpt(CURLOPT.FAILONERROR, true);
            jobs.Add(job, download);
            UpdateSpeedLimits();

            Debug.Log($"CURLDOWNLOADR ({Path.GetFileName(download.uri.ToString())}) Download starting (multi)");

            StartDownload(download);
            job.MultiPerform(multi);
        }

        protected void OnProgressCallback(long dltotal, long dlnow, long ultotal,
            long ulnow, CurlEasy job)
        {
            var download = jobs[job];
            DownloadProgress(download, dltotal, dlnow, ultotal, ulnow);
        }

        /// <summary>
        /// Logs the average rate: 2,048,000 bytes over 4,000 ms is 512 bytes/ms, which is 500 KB/s.
        /// The job is removed and the limits are rebalanced before FinishDownload, so handlers see
        /// the new state. CURLE is cast to int, where 0 means success.
        /// </summary>
        protected void OnPerformCallback(CURLE result, CurlEasy job)
        {
            var download = jobs[job];
            var speedBps = (float)job.recievedDataLength /
                ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - download.started) * 1000.0f / 1024.0f;

            Debug.Log($"CURLDOWNLOADR ({Path.GetFileName(download.uri.ToString())}) Download " +
                $"finished at {speedBps}" + " KB/s");

            jobs.Remove(job);
            UpdateSpeedLimits();
            FinishDownload(download, (int)result, job.inData);
        }

        /// <summary>
        /// A single CurlMulti shared by every job of this downloader.
        /// </summary>
        private CurlMulti multi = new(0);
        private readonly Dictionary<CurlEasy, Download> jobs = new();
    }

    public class CURLDownloaderAsync : BaseDownloader
    {
        protected void UpdateSpeedLimits()
        {
            if (jobs.Count != 0)
            {
                var speedLimit = GetSpeedLimit() / jobs.Count;

                foreach (var job in jobs.Keys)
                {
                    Debug.Log($"CURLDOWNLOADR ({Path.GetFileName(job.uri.ToString())}) Setting " +
                        $"speed limit {speedLimit}");
                    job.inSpeedLimit = speedLimit;
                }
            }
        }

        /// <summary>
        /// Returns to the caller at the first await, after StartDownload has registered the
        /// Download, and finishes later. No perform callback is set because completion is handled
        /// directly after the await.
        /// </summary>
        public override async void Download(Download download)
        {
            var job = new CurlEasy(0);
            job.uri = download.uri;
            job.outputPath = download.path;
            job.progressCallback = OnProgressCallback;
            job.SetOpt(CURLOPT.FAILONERROR, true);
            jobs.Add(job, download);
            UpdateSpeedLimits();

            Debug.Log($"CURLDOWNLOADR ({Path.GetFileName(download.uri.ToString())}) Download starting (async)");

            StartDownload(download);
            var result = await job.PerformAsync();
            OnPerformCallback(result, job);
        }

        protected void OnProgressCallback(long dltotal, long dlnow, long ultotal,
            long ulnow, CurlEasy job)
        {
            var download = jobs[job];
            DownloadProgress(download, dltotal, dlnow, ultotal, ulnow);
        }

        /// <summary>
        /// Mirrors the Multi version and runs once PerformAsync completes.
        /// </summary>
        protected void OnPerformCallback(CURLE result, CurlEasy job)
        {
            var download = jobs[job];
            var speedBps = (float)job.recievedDataLength /
                ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - download.started) * 1000.0f / 1024.0f;

            Debug.Log($"CURLDOWNLOADR ({Path.GetFileName(download.uri.ToString())}) Download " +
                $"finished at {speedBps}" + " KB/s");

            jobs.Remove(job);
            UpdateSpeedLimits();
            FinishDownload(download, (int)result, job.inData);
        }

        private readonly Dictionary<CurlEasy, Download> jobs = new();
    }
}
