/*
 * Keeps a map from URI to the Download currently in progress and drives each Download through its
 * state machine as a transfer runs. A subclass implements Download(Download) and then calls
 * StartDownload when the transfer begins, DownloadProgress as bytes arrive, and FinishDownload
 * with a numeric result in which 0 means success. FinishDownload takes the entry out of the map,
 * completes or fails the Download, and deletes its file on failure. AwaitDownload waits by polling
 * that same map every 500 ms. Download itself allows only PENDING→RUNNING, RUNNING↔PAUSED and
 * RUNNING→terminal moves, and raises state and progress events to its handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace com.jalbero.jm.net
{
    public abstract class BaseDownloader
    {
        public abstract void Download(Download download);

        /// <summary>
        /// Keeps a sliding window of at most historySpan timestamped samples per download, creating
        /// the list on the first call. With a span of 5, the sixth sample removes index 0, so the
        /// list then holds samples 2 to 6.
        /// </summary>
        protected void AddToHistory(Download download, long bytes)
        {
            List<HistoryEntry> entries;
            if (!history.TryGetValue(download, out entries))
            {
                entries = new List<HistoryEntry>(historySpan);
                history.Add(download, entries);
            }

            if (entries.Count == historySpan)
            {
                entries.RemoveAt(0);
            }

            entries.Add(new HistoryEntry(bytes));
        }

        /// <summary>
        /// The base class only stores the value. Subclasses override this or read it back through
        /// GetSpeedLimit to apply it to their transfers.
        /// </summary>
        public virtual void SetSpeedLimit(int speedLimit)
        {
            this.speedLimit = speedLimit;
        }

        public bool IsBusy()
        {
            return downloads.Count != 0;
        }

        /// <summary>
        /// A second Download for a URI already in the map is ignored and never calls Start, so it
        /// stays PENDING. Adding to the map before Start means state handlers already see
        /// IsDownloading(uri) as true.
        /// </summary>
        protected virtual void StartDownload(Download download)
        {
            if (!downloads.ContainsKey(download.uri))
            {
                downloads.Add(download.uri, download);
                download.Start();
            }
        }

        /// <summary>
        /// dlnow is the cumulative byte count, so each history sample is a running total and not a
        /// delta. The upload figures are ignored.
        /// </summary>
        protected virtual void DownloadProgress(Download download, 
            long dltotal, long dlnow, long ultotal, long ulnow)
        {
            AddToHistory(download, dlnow);
            download.Progress(dltotal, dlnow);
        }

        /// <summary>
        /// The entry is removed before Complete or Fail runs, so a poller in AwaitDownload that
        /// wakes up afterwards sees the finished result. Complete and Fail throw unless the
        /// Download is RUNNING.
        /// </summary>
        protected virtual void FinishDownload(Download download, int result, byte[] data = null)
        {
            downloads.Remove(download.uri);

            if (result == 0)
            {
                download.Complete(data);
            }
            else
            {
                download.Fail(result);

                if (download.path != null)
                {
                    File.Delete(download.path);
                }
            }
        }

        public int GetSpeedLimit()
        {
            return speedLimit;
        }

        public int GetDownloadCount()
        {
            return downloads.Count;
        }

        public bool IsDownloading(Uri uri)
        {
            return downloads.ContainsKey(uri);
        }

        public Download GetDownload(Uri uri)
        {
            Download download;

            if (downloads.TryGetValue(uri, out download))
            {
                return download;
            }

            return null;
        }
        
        /// <summary>
        /// Returns true at once for null. A timeout in ms, where 0 means none, and the caller's
        /// token share one linked source, so either of them ends the wait with false. A Download
        /// that is not in the map returns at once with its result, which is 0 (true) if it never
        /// ran.
        /// </summary>
        public async Task<bool> AwaitDownload(Download download, int timeout = 0, CancellationToken cancellationToken = default)
        {
            if (download == null)
            {
                return true;
            }

            using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

            if (timeout != 0)
            {
                cts.CancelAfter(timeout);
            }

            if (cts.Token.IsCancellationRequested)
            {
                return false;
            }

            try
            {
                // The check runs before the first delay, so an already finished download returns
                // without waiting 500 ms.
                while (!cts.Token.IsCancellationRequested)
                {
                    if (!downloads.ContainsKey(download.uri))
                    {
                        return (download.result == 0);
                    }

                    await Task.Delay(500, cts.Token);
                }
            }
            catch (TaskCanceledException)
            {
                return false;
            }            

            return false;
        }

        /// <summary>
        /// One progress sample. Its timestamp is local wall-clock milliseconds.
        /// </summary>
        protected struct HistoryEntry
        {
            public readonly long timestamp;
            public readonly long bytes;

            public HistoryEntry(long bytes)
            {
                // A tick is 100 ns and TicksPerMillisecond is 10,000, so for example 25,000 ticks
                // gives 2 ms with the fraction dropped.
                this.timestamp = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                this.bytes = bytes;
            }
        }

        /// <summary>
        /// Keyed by URI, so at most one Download per URI is active, and lookups by URI find
        /// whichever object was registered.
        /// </summary>
        private readonly Dictionary<Uri, Download> downloads = new();

        private int speedLimit = 0;

        private readonly Dictionary<Download, List<HistoryEntry>> history = new();
        /// <summary>
        /// Also used as the initial capacity of each history list.
        /// </summary>
        private readonly int historySpan = 5;
    }

    /// <summary>
    /// Holds the target, the result code, the payload and the timing of one transfer. Its state
    /// changes only through the methods below, which check each transition.
    /// </summary>
    public class Download
    {
        public enum State
        {
            PENDING,
            RUNNING,
            PAUSED,
            CANCELLED,
            FAILED,
            COMPLETED
        }

        public delegate void StateEventHandler(Download download);
        public delegate void ProgressEventHandler(Download download, long dltotal, long dlnow);

        public readonly Uri uri;
        public readonly string path;
        public byte[] data { get; protected set; }
        public int result { get; protected set; }
        public long started { get; protected set; }
        public long stopped { get; protected set; }
        public State state { get; protected set; }

        private StateEventHandler stateEventHandlers;
        private ProgressEventHandler progressEventHandlers;

        /// <summary>
        /// Handlers combine into one multicast delegate and are invoked in the order they were
        /// added. Nothing removes them.
        /// </summary>
        public void AddStateEventHandler(StateEventHandler handler)
        {
            if (stateEventHandlers == null)
            {
                stateEventHandlers = handler;
            }
            else
            {
                stateEventHandlers += handler;
            }
        }

        public void AddProgressEventHandler(ProgressEventHandler handler)
        {
            if (progressEventHandlers == null)
            {
                progressEventHandlers = handler;
            }
            else
            {
                progressEventHandlers += handler;
            }
        }

        /// <summary>
        /// Does nothing when no handler is registered.
        /// </summary>
        public void Progress(long total, long now)
        {
            if (progressEventHandlers != null)
            {
                progressEventHandlers.Invoke(this, total, now);
            }
        }

        /// <summary>
        /// A null path means the data is kept in memory, and FinishDownload then has no file to
        /// delete on failure.
        /// </summary>
        public Download(Uri uri, string path = null)
        {
            this.uri = uri;
            this.path = path;
            this.state = State.PENDING;
        }

        public void Start()
        {
            SetState(State.RUNNING);
        }

        public void Pause()
        {
            SetState(State.PAUSED);
        }

        /// <summary>
        /// The result is set before the state changes so that state handlers can read the code.
        /// </summary>
        public void Cancel(int result)
        {
            this.result = result;
            SetState(State.CANCELLED);
        }

        public void Fail(int result)
        {
            this.result = result;
            SetState(State.FAILED);
        }

        /// <summary>
        /// A result of 0 is what AwaitDownload reads as success.
        /// </summary>
        public void Complete(byte[] data)
        {
            this.result = 0;
            this.data = data;
            SetState(State.COMPLETED);
        }

        /// <summary>
        /// Any other transition throws a plain Exception. started is stamped only when leaving
        /// PENDING, so resuming from PAUSED keeps the original start time. stopped is stamped on
        /// every terminal state. PENDING is not checked, so SetState(PENDING) from a subclass is
        /// accepted from any state.
        /// </summary>
        protected void SetState(State state)
        {
            var oldState = this.state;

            switch (state)
            {
                case State.RUNNING:
                    if (this.state != State.PENDING && this.state != State.PAUSED)
                    {
                        throw new Exception();
                    }
                    if (this.state == State.PENDING)
                    {
                        this.started = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    }
                    break;

                case State.PAUSED:
                    if (this.state != State.RUNNING)
                    {
                        throw new Exception();
                    }
                    break;

                case State.CANCELLED:
                    if (this.state != State.RUNNING)
                    {
                        throw new Exception();
                    }
                    this.stopped = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    break;

                case State.FAILED:
                    if (this.state != State.RUNNING)
                    {
                        throw new Exception();
                    }
                    this.stopped = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    break;

                case State.COMPLETED:
                    if (this.state != State.RUNNING)
                    {
                        throw new Exception();
                    }
                    this.stopped = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
                    break;
            }

            this.state = state;

            // Handlers fire only on a real change, so setting PENDING on a PENDING download is
            // silent.
            if (stateEventHandlers != null && state != oldState)
            {
                stateEventHandlers.Invoke(this);
            }
        }
    }
}
