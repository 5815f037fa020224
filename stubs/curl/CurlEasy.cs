// Stand-in for CurlUnity's CurlEasy, CURLE and CURLOPT (libcurl bindings), written for this project's build; not the library.
// A transfer runs over HttpClient (file: URIs from disk); its callbacks are posted to the engine's main loop.
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace CurlUnity
{
    public enum CURLE
    {
        OK = 0,
        COULDNT_CONNECT = 7,
        HTTP_RETURNED_ERROR = 22,
        WRITE_ERROR = 23,
        FILE_COULDNT_READ_FILE = 37,
        UNKNOWN_OPTION = 48,
        RECV_ERROR = 56
    }

    public enum CURLOPT
    {
        FAILONERROR = 45
    }

    public class CurlEasy
    {
        public delegate void PerformCallback(CURLE result, CurlEasy easy);
        public delegate void ProgressCallback(long dltotal, long dlnow, long ultotal, long ulnow, CurlEasy easy);

        private static readonly HttpClient client = new() { Timeout = Timeout.InfiniteTimeSpan };

        public Uri uri;
        public string outputPath;
        public PerformCallback performCallback;
        public ProgressCallback progressCallback;
        public long inSpeedLimit; // bytes per second, 0 for no cap

        public byte[] inData { get; private set; }
        public long recievedDataLength { get; private set; }

        private bool failOnError;

        /// <summary>
        /// The pointer argument is ignored and no native handle is made, unlike CurlUnity, whose
        /// CurlEasy wraps a libcurl easy handle.
        /// </summary>
        public CurlEasy(IntPtr ptr = default)
        {
        }

        public CURLE SetOpt(CURLOPT option, bool value)
        {
            // Only FAILONERROR is kept here, and any other option value gives UNKNOWN_OPTION,
            // while libcurl accepts its whole option set.
            if (option != CURLOPT.FAILONERROR)
            {
                return CURLE.UNKNOWN_OPTION;
            }
            failOnError = value;
            return CURLE.OK;
        }

        public Task<CURLE> PerformAsync()
        {
            return Task.Run(Transfer);
        }

        public void MultiPerform(CurlMulti multi)
        {
            // The multi argument is ignored and the transfer runs on its own task, whereas libcurl
            // adds the easy handle to the multi handle, which drives it.
            Task.Run(async () =>
            {
                var result = await Transfer();
                EngineHost.Post(() => performCallback?.Invoke(result, this));
            });
        }

        private async Task<CURLE> Transfer()
        {
            inData = null;
            recievedDataLength = 0;
            var failure = uri.IsFile ? CURLE.FILE_COULDNT_READ_FILE : CURLE.COULDNT_CONNECT;
            HttpResponseMessage response = null;
            Stream input = null, output = null;
            try
            {
                long total;
                if (uri.IsFile)
                {
                    input = File.OpenRead(uri.LocalPath);
                    total = input.Length;
                }
                else
                {
                    response = await client.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead);
                    if (failOnError && (int)response.StatusCode >= 400)
                    {
                        return CURLE.HTTP_RETURNED_ERROR;
                    }
                    input = await response.Content.ReadAsStreamAsync();
                    total = response.Content.Headers.ContentLength ?? 0;
                }

                failure = CURLE.WRITE_ERROR;
                output = outputPath != null ? File.Create(outputPath) : new MemoryStream();
                failure = CURLE.RECV_ERROR;
                await Copy(input, output, total);
                if (output is MemoryStream memory)
                {
                    inData = memory.ToArray();
                }
                return CURLE.OK;
            }
            catch (Exception)
            {
                if (output is FileStream)
                {
                    output.Dispose();
                    File.Delete(outputPath);
                }
                return failure;
            }
            finally
            {
                output?.Dispose();
                input?.Dispose();
                response?.Dispose();
            }
        }

        // Reads in slices of a tenth of the cap and sleeps whenever the bytes so far run ahead of it.
        private async Task Copy(Stream input, Stream output, long total)
        {
            var buffer = new byte[65536];
            var clock = Stopwatch.StartNew();
            long limit = 0, windowStart = 0, windowBytes = 0, lastReport = -1000;
            int n;
            do
            {
                if (inSpeedLimit != limit)
                {
                    limit = inSpeedLimit;
                    windowStart = clock.ElapsedMilliseconds;
                    windowBytes = 0;
                }
                var slice = limit > 0 ? (int)Math.Clamp(limit / 10, 1, buffer.Length) : buffer.Length;
                n = await input.ReadAsync(buffer, 0, slice);
                await output.WriteAsync(buffer, 0, n);
                recievedDataLength += n;

                if (n == 0 || clock.ElapsedMilliseconds - lastReport >= 100)
                {
                    lastReport = clock.ElapsedMilliseconds;
                    var now = recievedDataLength;
                    EngineHost.Post(() => progressCallback?.Invoke(total, now, 0, 0, this));
                }

                if (limit > 0 && n > 0)
                {
                    windowBytes += n;
                    var ahead = windowStart + windowBytes * 1000 / limit - clock.ElapsedMilliseconds;
                    if (ahead > 0)
                    {
                        await Task.Delay((int)ahead);
                    }
                }
            }
            while (n > 0);
        }
    }
}
