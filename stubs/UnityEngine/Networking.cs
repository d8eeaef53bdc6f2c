// Stand-in for Unity's UnityWebRequest (not Unity's code): file:// and http(s):// downloads that
// finish on a later frame, raising `completed` on the main loop (Host.Frame).
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class AsyncOperation
    {
        /// <summary>
        /// A handler added after Complete is never called here, whereas Unity calls it at once.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Complete() => completed?.Invoke(this);
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
    }

    public class UnityWebRequest
    {
        /// <summary>
        /// This enum lacks Unity's DataProcessingError value.
        /// </summary>
        public enum Result { InProgress, Success, ConnectionError, ProtocolError }

        /// <summary>
        /// Requests give up after 20 seconds here; Unity's timeout defaults to 0, meaning none.
        /// </summary>
        static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };
        readonly string _url;
        Task<byte[]> _download;
        UnityWebRequestAsyncOperation _operation;

        UnityWebRequest(string url) => _url = url;

        public Result result { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new();

        public static UnityWebRequest Get(string uri) => new(uri);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (Uri.TryCreate(_url, UriKind.Absolute, out var uri) && uri.IsFile)
            {
                try { _download = Task.FromResult(File.ReadAllBytes(uri.LocalPath)); }
                catch (Exception e) { _download = Task.FromException<byte[]>(e); }
            }
            else _download = Task.Run(() => Http.GetByteArrayAsync(_url));
            Host.requests.Add(this);
            return _operation = new UnityWebRequestAsyncOperation();
        }

        // Called once a frame by the host; finishes the request when its download is done.
        internal void Poll()
        {
            if (!_download.IsCompleted) return;
            Host.requests.Remove(this);
            if (_download.IsCompletedSuccessfully)
            {
                result = Result.Success;
                downloadHandler.data = _download.Result;
            }
            else
            {
                var e = _download.Exception?.InnerException;
                result = e is HttpRequestException { StatusCode: not null } ? Result.ProtocolError : Result.ConnectionError;
                error = e?.Message ?? "Request aborted";
            }
            _operation.Complete();
        }
    }
}
