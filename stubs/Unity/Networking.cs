// Stand-in for UnityWebRequest on HttpClient; the operation that SendWebRequest returns finishes on the frame loop.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private readonly Dictionary<string, string> headers = new Dictionary<string, string>();

        /// <summary>
        /// Unity's Result also has DataProcessingError, which this stub never reports.
        /// </summary>
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        public string url, method;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public int timeout;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public long responseCode { get; private set; }

        public Result result { get; private set; }

        public void SetRequestHeader(string name, string value) => headers[name] = value;

        public UnityWebRequestAsyncOperation SendWebRequest() => new UnityWebRequestAsyncOperation(Send());

        private async Task Send()
        {
            using var client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
            using var message = new HttpRequestMessage(new HttpMethod(method), url);
            if (uploadHandler != null) message.Content = new ByteArrayContent(uploadHandler.data);
            foreach (var (name, value) in headers)
            {
                // Content-Type belongs to the body.
                if (!name.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) message.Headers.TryAddWithoutValidation(name, value);
                else if (message.Content != null) message.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(value);
            }
            using var cancel = new CancellationTokenSource(timeout > 0 ? TimeSpan.FromSeconds(timeout) : Timeout.InfiniteTimeSpan);
            try
            {
                using var response = await client.SendAsync(message, cancel.Token).ConfigureAwait(false);
                var body = await response.Content.ReadAsByteArrayAsync(cancel.Token).ConfigureAwait(false);
                if (downloadHandler != null) downloadHandler.data = body;
                responseCode = (long)response.StatusCode;
                result = responseCode >= 400 ? Result.ProtocolError : Result.Success;
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException)
            {
                result = Result.ConnectionError;
            }
        }

        /// <summary>
        /// Dispose does nothing in this stub, so a request still in flight keeps running; Unity's
        /// Dispose frees the request's resources and its handlers.
        /// </summary>
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly Task request;

        internal UnityWebRequestAsyncOperation(Task request) => this.request = request;

        public override bool isDone => request.IsCompleted;
    }

    public class UploadHandler
    {
        internal byte[] data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class DownloadHandler
    {
        internal byte[] data;

        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }
}
