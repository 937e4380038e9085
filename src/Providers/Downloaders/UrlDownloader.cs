/*
 * Runs web downloads on Unity's main thread while letting code on any thread await them. GetData
 * and GetTexture put a request on a concurrent queue and poll its IsDone flag. Update takes at
 * most one request per frame and starts a coroutine that sends it, stores a response and then sets
 * IsDone. The hidden singleton is created only while the application is playing, so Instance is
 * null in edit mode and calls on it fail there.
 */
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace MapOperator.Runtime.Providers.Downloaders
{
    public class UrlDownloader : MonoBehaviour
    {
        private static UrlDownloader _instance;
        public static UrlDownloader Instance
        {
            get
            {
                Initialize();
                return _instance;
            }
        }

        private readonly ConcurrentQueue<WebRequest> _requests = new ConcurrentQueue<WebRequest>();

        /// <summary>
        /// Creates the singleton at most once. It does nothing outside play mode, so a later call
        /// in play mode can still create it.
        /// </summary>
        public static void Initialize(bool visible = false)
        {
            if (_instance != null) return;
            
            if (!Application.isPlaying) return;

            var gameObject = new GameObject("UrlDownloader");
            // HideAndDontSave keeps the object out of the hierarchy and out of saved scenes unless
            // visible is requested.
            if (!visible)
                gameObject.hideFlags = HideFlags.HideAndDontSave;
            
            _instance = gameObject.AddComponent<UrlDownloader>();
        }

        private void Update()
        {
            // Starts only one request per frame, so a burst of requests is spread over later
            // frames.
            if (_requests.TryDequeue(out WebRequest webRequest))
            {
                StartCoroutine(ExecuteWebRequest(webRequest));
            }
        }

        private IEnumerator ExecuteWebRequest(WebRequest webRequest)
        {
            using var www = webRequest.IsTexture
                ? UnityWebRequestTexture.GetTexture(webRequest.Uri)
                : UnityWebRequest.Get(webRequest.Uri);
            
            // The timeout is in seconds.
            www.timeout = 90;
            if (Application.productName != null)
                www.SetRequestHeader("X-ClientName", Application.productName);
            if (Application.version != null)
                www.SetRequestHeader("X-ClientVersion", Application.version);

            {
                yield return www.SendWebRequest();
                
                if (www.result != UnityWebRequest.Result.Success)
                {
                    Console.WriteLine( "StatusCode:{0},Content:{1}", www.responseCode, www.error);
                    Debug.LogWarning("Failed to download data from: " + webRequest.Uri
                                                                      + " - code " + www.responseCode + " - "
                                                                      + www.error);
                    // A failed download still gets a response of the matching type, with null data
                    // and the response code, so the waiting loop ends instead of polling forever.
                    webRequest.Response = webRequest.IsTexture
                        ? new URLTextureResponse(www.responseCode, null)
                        : new URLResponse(null, www.responseCode);
                }
                else
                {
                    if (webRequest.IsTexture)
                    {
                        var texture = DownloadHandlerTexture.GetContent(www);
                        webRequest.Response = new URLTextureResponse(www.responseCode, texture);
                    }
                    else
                    {
                        webRequest.Response = new URLResponse(www.downloadHandler.data, www.responseCode);
                    }
                }

                // Set only after Response is assigned. The loops in GetData and GetTexture wait on
                // this flag.
                webRequest.IsDone = true;
            }
        }

        /// <summary>
        /// This polls every millisecond (or next frame) until the coroutine finishes: a yield on a
        /// pool thread would requeue at once and keep the pool from its other work. Cancelling the token ends
        /// only the wait, not the download.
        /// </summary>
        public async Task<URLResponse> GetData(Uri uri, CancellationToken token)
        {
            var webRequest = new WebRequest(uri);
            _requests.Enqueue(webRequest);
            while (!webRequest.IsDone)
            {
                token.ThrowIfCancellationRequested();
                
                await Task.Delay(1);
            }
            return webRequest.Response;
        }
        
        public async Task<URLTextureResponse> GetTexture(Uri uri, CancellationToken token)
        {
            var webRequest = new WebRequest(uri) {IsTexture = true};
            _requests.Enqueue(webRequest);
            while (!webRequest.IsDone)
            {
                token.ThrowIfCancellationRequested();
                
                await Task.Delay(1);
            }
            // IsTexture makes the coroutine build a URLTextureResponse on both success and
            // failure, so the cast has a texture response to work with.
            return webRequest.Response as URLTextureResponse;
        }

        /// <summary>
        /// Toggling enabled stops or resumes Update, so queued requests are not started while
        /// disabled. Coroutines that are already running keep going.
        /// </summary>
        public void Enable()
        {
            enabled = true;
        }

        public void Disable()
        {
            enabled = false;
        }

        /// <summary>
        /// Shared between the awaiting method, which creates it and reads Response, and the
        /// main-thread coroutine, which fills it in.
        /// </summary>
        private class WebRequest
        {
            public bool IsDone;
            public readonly Uri Uri;
            public bool IsTexture;
            public URLResponse Response;

            public WebRequest(Uri uri)
            {
                Uri = uri;
            }
        }
    }
}
