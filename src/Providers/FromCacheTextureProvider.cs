/*
 * Loads a cached tile texture by asking UnityWebRequestTexture for the file in each cache
 * directory in turn, decoding the first successful response into a texture named after the cache
 * file. Unlike the base provider, it returns null rather than an Error result when no directory
 * succeeds or an exception is caught. It returns an Error result only when decoding yields no
 * texture.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.ResultHandlers.Interfaces;
using MessagePack;
using UnityEngine;
using UnityEngine.Networking;
using Path = System.IO.Path;

namespace MapOperator.Runtime.Providers
{
    public class FromCacheTextureProvider : FromCacheProvider<Texture2D>
    {
        public FromCacheTextureProvider(ICacheResultHandler<Texture2D> cacheResultHandler) : base(cacheResultHandler)
        {
        }

        protected override async Task<IResult<Texture2D>> LoadFromDisk(CancellationToken cancellationToken)
        {
            try
            {
                foreach (var dir in CacheResultHandler.CacheParameters.EnumerateDirectories())
                {
                    var fileName = CacheResultHandler.GetFileName();
                    var fileUri = Path.Combine(dir, CacheResultHandler.GetFileName());

                    using var uwr = UnityWebRequestTexture.GetTexture(fileUri);
                    var request = uwr.SendWebRequest();

                    // Polls the request on each yield, checking the token every time; a
                    // cancellation throws, is swallowed by the catch below and ends in a null
                    // return.
                    while (!request.isDone)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        await Task.Yield();
                    }

                    // A failed request for one directory, such as a missing file, just moves on to
                    // the next directory.
                    if (uwr.result == UnityWebRequest.Result.Success)
                    {
                        var cachedTexture = DownloadHandlerTexture.GetContent(uwr);
                        if (cachedTexture == null)
                            return new Result<Texture2D>(null, ResponseStatus.Error);
                        cachedTexture.name = fileName;
                        return new Result<Texture2D>(cachedTexture, ResponseStatus.Ok);
                    }
                }
            }
            catch (MessagePackSerializationException e)
            {
                Debug.LogError("MessagePackError - Make sure your target API is set to .NET 4 or higher: " +
                               CacheResultHandler + " - " + e);
            }
            catch (Exception e)
            {
                if (e is not OperationCanceledException)
                    Debug.LogError("Exception during file loading: " + CacheResultHandler + " - " + e);
            }

            // Here default is null, which Provider treats as a cache miss.
            return default;
        }
    }
}
