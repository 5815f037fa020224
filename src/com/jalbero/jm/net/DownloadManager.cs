/*
 * Interface for queueing a Download or awaiting one, either by object or by Uri with a progress
 * handler, with optional timeout and cancellation; each await returns a bool Task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace com.jalbero.jm.net
{
    public interface DownloadManager
    {
        void QueueDownload(Download download);

        Task<bool> AwaitDownload(Download download, int timeout = 0, CancellationToken cancellationToken = default);

        Task<bool> AwaitDownload(Uri uri, Download.ProgressEventHandler progressEventHandler, int timeout = 0, CancellationToken cancellationToken = default);
    }
}
