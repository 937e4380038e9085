/*
 * Reads the cached file for the handler's file name from the first cache directory with non-empty
 * content, and lets the handler turn the bytes into a result. Failures never escape: caught errors
 * become Error results carrying the exception, while an absent file or a cancellation becomes an
 * Error result without one. Provider calls RemoveIfExists to drop a cache entry that did not
 * validate.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Providers.IO;
using MapOperator.Runtime.ResultHandlers.Interfaces;
using MapOperator.Runtime.Utils.Extensions;
using MessagePack;
using UnityEngine;

namespace MapOperator.Runtime.Providers
{
    public class FromCacheProvider<T> : IProvider<T>
    {
        protected readonly ICacheResultHandler<T> CacheResultHandler;

        public FromCacheProvider(ICacheResultHandler<T> cacheResultHandler)
        {
            CacheResultHandler = cacheResultHandler;
        }

        public async Task<IResult<T>> GetResultAsync(CancellationToken cancellationToken)
        {
            return await LoadFromDisk(cancellationToken);
        }

        protected virtual async Task<IResult<T>> LoadFromDisk(CancellationToken cancellationToken)
        {
            try
            {
                var loadedBytes = await FileReader.LoadFromDiskAsync(CacheResultHandler.CacheParameters,
                    CacheResultHandler.GetFileName(), cancellationToken);
                // Empty bytes mean no directory had the file, which falls through to the plain
                // Error result at the end.
                if (!loadedBytes.IsNullOrEmpty())
                {
                    var data = await CacheResultHandler.ProcessBytes(loadedBytes, cancellationToken);
                    return new CacheResult<T>(data, ResponseStatus.Ok);
                }
            }
            catch (MessagePackSerializationException e)
            {
                Debug.LogError("MessagePackError - Make sure your target API is set to .NET 4 or higher: " +
                               CacheResultHandler + " - " + e);
                return new CacheResult<T>(e);
            }
            catch (Exception e)
            {
                // Cancellation is swallowed here and also ends in the exception-free Error result,
                // so callers must check their token themselves.
                if (e is not OperationCanceledException)
                {
                    Debug.LogWarning("Exception during file loading: " + CacheResultHandler + " - " + e);
                    return new CacheResult<T>(e);
                }
            }
            
            return new CacheResult<T>(default,ResponseStatus.Error); 
        }

        public void RemoveIfExists()
        {
            // Deletion targets the file under GetCachePath only, the same path that Provider saves
            // to.
            var filePath = System.IO.Path.Combine(CacheResultHandler.CacheParameters.GetCachePath(),
                CacheResultHandler.GetFileName());
            if (System.IO.File.Exists(filePath))
                System.IO.File.Delete(filePath);
        }
    }
}
