/*
 * Gets a result cache-first. A cached result that the handler validates is returned as is.
 * Otherwise the cache file is deleted and the server provider fetches a fresh result; a valid
 * fresh result has its raw response bytes written to the cache before it is returned.
 * OnResultProvided fires with the data of whatever result comes back.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Providers.IO;
using MapOperator.Runtime.ResultHandlers.Interfaces;
using UnityEngine;

namespace MapOperator.Runtime.Providers
{
    public class Provider<T> : IProvider<T>
    {
        public event Action<T> OnResultProvided;

        private readonly IResultHandler<T> _resultHandler;

        /// <summary>
        /// Protected so that subclasses can swap in their own cache and server providers after this
        /// constructor has run.
        /// </summary>
        protected FromCacheProvider<T> CacheProvider;
        protected FromServerProvider<T> ServerProvider;

        public Provider(IResultHandler<T> resultHandler,
            IRequestsDispatcher requestsDispatcher)
        {
            _resultHandler = resultHandler;
            ServerProvider = new FromServerProvider<T>(resultHandler, requestsDispatcher);
            CacheProvider = new FromCacheProvider<T>(_resultHandler);
        }

        public virtual async Task<IResult<T>> GetResultAsync(CancellationToken cancellationToken)
        {
            var result = await GetProvidedResultAsync(cancellationToken);
            // Fires even for an Error result, whose Data may be default.
            OnResultProvided?.Invoke(result.Data);
            return result;
        }

        private async Task<IResult<T>> GetProvidedResultAsync(CancellationToken cancellationToken)
        {
            var result = await CacheProvider.GetResultAsync(cancellationToken);

            // Null counts as a miss, while an Error result from the cache still passes if the
            // handler accepts its data.
            if (result != null && 
                await _resultHandler.ValidateResult(result.Data))
                return result;

            CacheProvider.RemoveIfExists();

            result = await ServerProvider.GetResultAsync(cancellationToken);

            if (await _resultHandler.ValidateResult(result.Data))
            {
                // The raw downloaded bytes are cached rather than the processed result, so a later
                // cache load processes them again.
                await SaveResult(ServerProvider.URLResponse.Data, cancellationToken);
                return result;
            }

            return result;
        }

        private async Task SaveResult(byte[] data, CancellationToken cancellationToken)
        {
            try
            {
                // An empty cache path disables saving, and write errors are logged, so a failed
                // save never fails the request.
                if (!string.IsNullOrEmpty(_resultHandler.CacheParameters.GetCachePath()))
                    await FileWriter.WriteFileAsync(
                        System.IO.Path.Combine(_resultHandler.CacheParameters.GetCachePath(), _resultHandler.GetFileName()),
                        data, cancellationToken);
            }
            catch (Exception e)
            {
                Debug.LogError("Exception during saving file: " + _resultHandler + " - " + e);
            }
        }
    }
}
