// Stand-in for the Unity engine's UnityWebRequest and its handlers (UnityEngine.Networking), written for this project's build; not the engine.
// Transfers run on HttpClient (file: URIs read from disk); the result is applied on the main loop, through the
// SynchronizationContext current when the request was sent, so the loop is never blocked.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        List<Action> continuations = new List<Action>();

        public bool isDone { get; private set; }
        /// <summary>
        /// In Unity a handler added after the operation is done runs at once; here it is a plain
        /// event, so a handler added after Finish never runs, and only an awaiter still sees the
        /// finished operation.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal override bool KeepWaiting => !isDone;

        internal void Finish()
        {
            List<Action> run;
            lock (this)
            {
                isDone = true;
                run = continuations;
                continuations = null;
            }
            completed?.Invoke(this);
            foreach (var continuation in run)
                continuation();
        }

        public Awaiter GetAwaiter() => new Awaiter(this);

        public readonly struct Awaiter : INotifyCompletion
        {
            readonly AsyncOperation op;
            internal Awaiter(AsyncOperation op) { this.op = op; }
            public bool IsCompleted => op.isDone;
            public void GetResult() { }

            public void OnCompleted(Action continuation)
            {
                lock (op)
                    if (!op.isDone)
                    {
                        op.continuations.Add(continuation);
                        return;
                    }
                continuation();
            }
        }
    }
}

namespace UnityEngine.Networking
{
    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        public UnityWebRequest webRequest { get; }
    }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? "" : System.Text.Encoding.UTF8.GetString(data);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly Uri uri;
        internal DownloadHandlerAudioClip(Uri uri) { this.uri = uri; }

        public AudioClip audioClip => data == null ? null : new AudioClip(Path.GetFileNameWithoutExtension(uri.AbsolutePath), data);

        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(Uri uri, AudioType audioType)
            => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerAudioClip(uri) };
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError,
        }

        static readonly HttpClient client = new HttpClient();

        readonly Dictionary<string, string> requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> responseHeaders;
        HttpContent body;
        UnityWebRequestAsyncOperation operation;

        public UnityWebRequest(Uri uri, string method)
        {
            this.uri = uri;
            this.method = method;
        }

        public Uri uri { get; }
        public string method { get; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => Get(new Uri(uri));
        public static UnityWebRequest Get(Uri uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };
        public static UnityWebRequest Head(Uri uri) => new UnityWebRequest(uri, "HEAD");
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(new Uri(uri), "DELETE");

        // The fields go as a URL-encoded form.
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
            => new UnityWebRequest(new Uri(uri), "POST")
            {
                downloadHandler = new DownloadHandlerBuffer(),
                body = new FormUrlEncodedContent(formFields ?? new Dictionary<string, string>()),
            };

        public static UnityWebRequest Put(string uri, string bodyData)
            => new UnityWebRequest(new Uri(uri), "PUT")
            {
                downloadHandler = new DownloadHandlerBuffer(),
                body = new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(bodyData ?? "")),
            };

        public void SetRequestHeader(string name, string value) => requestHeaders[name] = value;

        public void Dispose() => body?.Dispose();

        public string GetResponseHeader(string name)
            => responseHeaders != null && responseHeaders.TryGetValue(name, out var v) ? v : null;

        public Dictionary<string, string> GetResponseHeaders() => responseHeaders;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again.");
            operation = new UnityWebRequestAsyncOperation(this);
            var context = SynchronizationContext.Current;
            Transfer().ContinueWith(t =>
            {
                // With no synchronization context at send time, Apply, the completed event and
                // every awaiting continuation run on a thread-pool thread, whereas Unity always
                // finishes requests on the main thread.
                if (context != null)
                    context.Post(_ => Apply(t.Result), null);
                else
                    Apply(t.Result);
            });
            return operation;
        }

        sealed class Outcome
        {
            internal long code;
            internal Result result;
            internal string error;
            internal byte[] data;
            internal Dictionary<string, string> headers;
        }

        async Task<Outcome> Transfer()
        {
            if (uri.IsFile)
            {
                try
                {
                    return new Outcome { code = 200, result = Result.Success, data = await File.ReadAllBytesAsync(uri.LocalPath) };
                }
                catch (Exception)
                {
                    return new Outcome { result = Result.ConnectionError, error = "Cannot read file: " + uri.LocalPath };
                }
            }
            try
            {
                using var request = new HttpRequestMessage(new HttpMethod(method), uri) { Content = body };
                foreach (var h in requestHeaders)
                    if (!request.Headers.TryAddWithoutValidation(h.Key, h.Value))
                    {
                        request.Content ??= new ByteArrayContent(new byte[0]);
                        request.Content.Headers.Remove(h.Key);
                        request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using var response = await client.SendAsync(request).ConfigureAwait(false);
                var outcome = new Outcome
                {
                    code = (long)response.StatusCode,
                    result = (int)response.StatusCode >= 400 ? Result.ProtocolError : Result.Success,
                    data = await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false),
                    headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase),
                };
                if (outcome.result == Result.ProtocolError)
                    outcome.error = "HTTP/1.1 " + outcome.code + " " + response.ReasonPhrase;
                foreach (var h in response.Headers)
                    outcome.headers[h.Key] = string.Join(", ", h.Value);
                foreach (var h in response.Content.Headers)
                    outcome.headers[h.Key] = string.Join(", ", h.Value);
                return outcome;
            }
            catch (HttpRequestException e)
            {
                return new Outcome { result = Result.ConnectionError, error = "Cannot connect to destination host (" + e.Message + ")" };
            }
            catch (Exception e)
            {
                return new Outcome { result = Result.ConnectionError, error = e.Message };
            }
        }

        void Apply(Outcome o)
        {
            responseCode = o.code;
            result = o.result;
            error = o.error;
            responseHeaders = o.headers;
            if (downloadHandler != null)
                downloadHandler.data = o.data ?? new byte[0];
            operation.Finish();
        }
    }
}
