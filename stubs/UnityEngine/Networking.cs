// Stand-in for Unity written for this project: web requests (UnityWebRequest) run on System.Net.Http, only what the game uses.
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    // Done once the request has finished, one way or another.
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Unity's enum also has DataProcessingError, which this stub never reports.
        /// </summary>
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        static readonly HttpClient _Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        readonly string _url;
        readonly string _method;
        readonly string _body;
        readonly string _contentType;
        readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation _operation;
        bool _disposed;

        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; private set; }
        // Seconds; 0 waits for ever.
        public int timeout { get; set; }

        UnityWebRequest(string url, string method, string body, string contentType, bool download)
        {
            _url = url;
            _method = method;
            _body = body;
            _contentType = contentType;
            if (download) downloadHandler = new DownloadHandler();
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", null, null, true);
        public static UnityWebRequest Post(string uri, string postData, string contentType) => new UnityWebRequest(uri, "POST", postData, contentType, true);
        // As in Unity, a DELETE request has no download handler.
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE", null, null, false);

        /// <summary>
        /// Unlike Unity, where SendWebRequest returns at once and the request completes over later
        /// frames, this blocks the calling thread until the response or failure is in, so isDone is
        /// already true on return.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent.");
            _operation = new UnityWebRequestAsyncOperation();
            if (timeout > 0) _cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            // The answer is in before the next frame, so that a run plays the same way every time.
            Task.Run(Run).Wait();
            return _operation;
        }

        async Task Run()
        {
            try {
                using var message = new HttpRequestMessage(new HttpMethod(_method), _url);
                if (_body != null) message.Content = new StringContent(_body, Encoding.UTF8, _contentType);
                using var response = await _Client.SendAsync(message, _cancel.Token);
                string text = await response.Content.ReadAsStringAsync(_cancel.Token);
                responseCode = (long)response.StatusCode;
                if (downloadHandler != null) downloadHandler.text = text;
                if (response.IsSuccessStatusCode) {
                    result = Result.Success;
                }
                else {
                    result = Result.ProtocolError;
                    error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                }
            }
            catch (OperationCanceledException) {
                result = Result.ConnectionError;
                error = _disposed ? "Request aborted" : "Request timeout";
            }
            catch (Exception exception) {
                result = Result.ConnectionError;
                error = exception.Message;
            }
            Thread.MemoryBarrier();
            _operation.isDone = true;
        }

        // Aborts a request still running.
        public void Dispose()
        {
            _disposed = true;
            _cancel.Cancel();
        }
    }
}
