/*
 * Wraps one configured server. It picks the request's query that matches the server's request type
 * and waits while the server already has its maximum number of downloads running. It then builds
 * the full URI and downloads either a texture or raw data through the shared UrlDownloader.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using UnityEngine;

namespace MapOperator.Runtime.Providers.Downloaders
{
    internal class ServerDownloadQueue
    {
        private readonly Uri _serverUri;
        private readonly ServerSpecification _config;
        /// <summary>
        /// Counts the downloads in progress on this server; it is raised and lowered with
        /// Interlocked around each download.
        /// </summary>
        private int _runningRequests;

        public ServerDownloadQueue(ServerSpecification config)
        {
            _config = config;
            _runningRequests = 0;
            _serverUri = new Uri(config.Url);
        }

        public async Task<URLResponse> Download(URLRequest request, CancellationToken token)
        {
            var query = GetRequestQuery(request);

            // A null result tells RequestsDispatcher that this server cannot serve the request, so
            // it moves on without waiting.
            if (string.IsNullOrEmpty(query))
                return null;

            // Polls every 500 ms; the token both aborts the wait and cancels the delay.
            while (_runningRequests >= _config.MaxRequests)
            {
                token.ThrowIfCancellationRequested();
                await Task.Delay(500, token);
            }

            return await StartDownload(request, query, token);
        }

        private async Task<URLResponse> StartDownload(URLRequest request, string query, CancellationToken token)
        {
            Interlocked.Increment(ref _runningRequests);

            try
            {
                // The query is resolved relative to the server URI by standard URI rules, so
                // whether the server URL ends with '/' decides whether its last path segment is
                // kept.
                var uri = new Uri(_serverUri, query);
                
                return await Download(uri, token, request is URLTextureRequest);
            }
            finally
            {
                // The finally block lowers the count even when the download throws or is
                // cancelled, so the slot is never lost.
                Interlocked.Decrement(ref _runningRequests);
                
            }
        }

        private async ValueTask<URLResponse> Download(Uri uri, CancellationToken token, bool isTexture)
        {
            Debug.Log($"Download {uri}");
            if (isTexture)
                return await UrlDownloader.Instance.GetTexture(uri, token);
            
            return await UrlDownloader.Instance.GetData(uri, token);
        }

        private string GetRequestQuery(URLRequest request)
        {
            switch (_config.RequestType)
            {
                case RequestType.Parameters:
                    if (request.HasParametersUrl)
                        return request.Parameters.Request;
                    break;
                case RequestType.Directory:
                    if (request.HasDirectoryUrl)
                        return request.Directory.Request;
                    break;
            }

            return null;
        }
    }
}
