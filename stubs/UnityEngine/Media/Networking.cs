// Stand-in for UnityEngine.Networking (UnityWebRequest, UnityWebRequestTexture, download and certificate handlers): real HTTP through one HttpClient, file paths and file:// URIs read from disk.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class CertificateHandler : IDisposable
    {
        /// <summary>Called with the server's leaf certificate for a new TLS connection; true accepts it.</summary>
        protected virtual bool ValidateCertificate(byte[] certificateData) => false;

        internal bool Validate(byte[] certificateData) => ValidateCertificate(certificateData);

        public virtual void Dispose() { }
    }

    public abstract class DownloadHandler : IDisposable
    {
        internal byte[] Received;

        public byte[] data => Received;
        public string text => Received == null ? null : Encoding.UTF8.GetString(Received);
        public string error { get; internal set; }
        public bool isDone { get; internal set; }

        /// <summary>Runs on the request's worker thread; false when the data can't be processed.</summary>
        internal virtual bool Complete(byte[] bytes)
        {
            Received = bytes;
            isDone = true;
            return true;
        }

        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    /// <summary>Decodes PNG/JPEG off the main thread; the Texture2D itself is made on first read.</summary>
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        private Color32[] _decoded;
        private int _width, _height;
        private Texture2D _texture;

        public DownloadHandlerTexture() { }

        /// <summary>
        /// The readable argument is ignored in this stub, so the texture is always built the same
        /// way; in Unity it decides whether the texture keeps a CPU-readable copy of its pixels.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }

        public Texture2D texture
        {
            get
            {
                if (_texture is null && _decoded != null)
                {
                    _texture = new Texture2D(2, 2);
                    _texture.SetDecoded(_decoded, _width, _height);
                }
                return _texture;
            }
        }

        internal override bool Complete(byte[] bytes)
        {
            base.Complete(bytes);
            _decoded = Texture2D.Decode(bytes, out _width, out _height);
            if (_decoded == null) error = "Failed to decode texture";
            return _decoded != null;
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (www.downloadHandler is not DownloadHandlerTexture handler)
                throw new InvalidOperationException("The UnityWebRequest has no DownloadHandlerTexture.");
            if (!www.isDone) throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            return handler.texture;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            webRequest = request;
        }

        public UnityWebRequest webRequest { get; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        private static readonly HttpRequestOptionsKey<UnityWebRequest> RequestKey = new HttpRequestOptionsKey<UnityWebRequest>("UnityWebRequest");
        private static readonly HttpClient Client = CreateClient();
        private readonly Dictionary<string, string> _requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private CancellationTokenSource _cts;
        private UnityWebRequestAsyncOperation _operation;
        private volatile bool _isDone;
        private volatile bool _aborted;

        public UnityWebRequest(string url, string method = "GET", DownloadHandler downloadHandler = null)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
        }

        public UnityWebRequest(Uri uri, string method = "GET", DownloadHandler downloadHandler = null)
            : this(!uri.IsAbsoluteUri ? uri.OriginalString : uri.IsFile ? uri.LocalPath : uri.AbsoluteUri, method, downloadHandler)
        {
        }

        /// <summary>
        /// These setters, like SetRequestHeader, still accept changes after SendWebRequest in this
        /// stub, but a send already started keeps the values it read; Unity throws an
        /// InvalidOperationException when a sent request's fields are altered.
        /// </summary>
        public string url { get; set; }
        public Uri uri => new Uri(url, UriKind.RelativeOrAbsolute);
        public string method { get; set; }

        /// <summary>Seconds; 0 waits without limit.</summary>
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public CertificateHandler certificateHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;
        public Result result { get; private set; } = Result.InProgress;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public bool isDone => _isDone;

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer());
        public static UnityWebRequest Get(Uri uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer());

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a request header with an empty name");
            _requestHeaders[name] = value;
        }

        /// <summary>Starts the request on a worker thread; the operation's isDone turns true when it has ended.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (_operation != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its fields cannot be altered");
            _operation = new UnityWebRequestAsyncOperation(this);
            _cts = new CancellationTokenSource();
            if (timeout > 0) _cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            var token = _cts.Token;
            Task.Run(() => RunAsync(token));
            return _operation;
        }

        public void Abort()
        {
            if (_isDone || _cts == null) return;
            _aborted = true;
            _cts.Cancel();
        }

        public void Dispose()
        {
            Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeCertificateHandlerOnDispose) certificateHandler?.Dispose();
        }

        private async Task RunAsync(CancellationToken token)
        {
            try
            {
                var target = Uri.TryCreate(url, UriKind.Absolute, out var u) ? u : null;
                if (target == null || target.IsFile)
                {
                    var bytes = await File.ReadAllBytesAsync(target?.LocalPath ?? url, token).ConfigureAwait(false);
                    responseCode = 200;
                    Complete(bytes, null);
                    return;
                }
                using var request = new HttpRequestMessage(new HttpMethod(method), target);
                foreach (var header in _requestHeaders) request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                request.Options.Set(RequestKey, this);
                using var response = await Client.SendAsync(request, HttpCompletionOption.ResponseContentRead, token).ConfigureAwait(false);
                responseCode = (long)response.StatusCode;
                var body = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                Complete(body, responseCode >= 400
                    ? $"HTTP/{response.Version.Major}.{response.Version.Minor} {responseCode} {response.ReasonPhrase}"
                    : null);
            }
            catch (OperationCanceledException)
            {
                Fail(_aborted ? "Request aborted" : "Request timeout");
            }
            catch (HttpRequestException e) when (e.InnerException is SocketException s)
            {
                Fail(s.SocketErrorCode == SocketError.HostNotFound || s.SocketErrorCode == SocketError.TryAgain
                    ? "Cannot resolve destination host"
                    : "Cannot connect to destination host");
            }
            catch (Exception e)
            {
                Fail(e.Message);
            }
            finally
            {
                Thread.MemoryBarrier();
                _isDone = true;
                _operation.isDone = true;
            }
        }

        private void Complete(byte[] bytes, string protocolError)
        {
            if (protocolError != null)
            {
                // An error body is kept as data but not processed (no texture decode).
                if (downloadHandler != null)
                {
                    downloadHandler.Received = bytes;
                    downloadHandler.isDone = true;
                }
                error = protocolError;
                result = Result.ProtocolError;
            }
            else if (downloadHandler != null && !downloadHandler.Complete(bytes))
            {
                error = "Data Processing Error, see Download Handler error";
                result = Result.DataProcessingError;
            }
            else
            {
                result = Result.Success;
            }
        }

        private void Fail(string message)
        {
            error = message;
            result = Result.ConnectionError;
        }

        private static HttpClient CreateClient()
        {
            var handler = new HttpClientHandler
            {
                AutomaticDecompression = System.Net.DecompressionMethods.All,
                ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) =>
                    message.Options.TryGetValue(RequestKey, out var request) && request.certificateHandler != null
                        ? request.certificateHandler.Validate(certificate.RawData)
                        : errors == SslPolicyErrors.None
            };
            return new HttpClient(handler) { Timeout = Timeout.InfiniteTimeSpan };
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);
        public static UnityWebRequest GetTexture(Uri uri) => GetTexture(uri, false);
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(!nonReadable));
        public static UnityWebRequest GetTexture(Uri uri, bool nonReadable) => new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(!nonReadable));
    }
}
