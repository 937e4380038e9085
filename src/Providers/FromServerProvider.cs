/*
 * Fetches a result from servers through the dispatcher, lets the handler process and validate it,
 * and retries with randomised backoff for up to the handler's RepeatNum attempts, never fewer than
 * one. The last response and processed result stay readable in URLResponse and Result, which
 * Provider uses to cache the raw bytes.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Providers.Exceptions;
using MapOperator.Runtime.ResultHandlers.Interfaces;
using MessagePack;
using UnityEngine;
using Random = System.Random;

namespace MapOperator.Runtime.Providers
{
    public class FromServerProvider<T> : IProvider<T>
    {
        public const int DELAY_UPON_FAIL = 2000;
        public readonly IServerResultHandler<T> ResultHandler;
        public readonly IRequestsDispatcher RequestsDispatcher;

        public FromServerProvider(IServerResultHandler<T> resultHandler, IRequestsDispatcher requestsDispatcher)
        {
            ResultHandler = resultHandler;
            RequestsDispatcher = requestsDispatcher;
        }

        public URLResponse URLResponse { get; private set; }
        public T Result { get; protected set; }

        public virtual async Task<IResult<T>> GetResultAsync(CancellationToken cancellationToken)
        {
            // A RepeatNum of zero or less still gives one attempt.
            var repeatNum = 1;
            if (ResultHandler.RepeatNum > 0)
                repeatNum = ResultHandler.RepeatNum;
            var errors = 0;

            while (repeatNum > 0)
            {
                try
                {
                    URLResponse = await RequestsDispatcher.GetURLResponse(ResultHandler.GetURLRequest(), cancellationToken);

                    Result = await ResultHandler.ProcessURLResponse(URLResponse, cancellationToken);
                    if (await ResultHandler.ValidateResult(Result)) 
                        return new ServerResult<T>(Result, ResponseStatus.Ok, URLResponse.Code);
                }
                catch (Exception e)
                {
                    // Cancellation is rethrown at once rather than counted as a failed attempt.
                    if (e is OperationCanceledException)
                        throw e;

                    if (e is MessagePackSerializationException)
                    {
                        Debug.LogError(
                            "MessagePackError - Make sure your target API is set to .NET 4 or higher: " +
                            ResultHandler + " - " + e);
                    }
                    else if (e is FailedToDownloadException downloadException)
                    {
                        Debug.LogWarning(e);
                        // The dispatcher has already tried every server, so no retry happens here;
                        // the failure's code is returned in an Error result.
                        return new ServerResult<T>(default, ResponseStatus.Error, downloadException.Code);
                    }
                    else
                    {
                        Debug.LogError("Exception during file download: " + ResultHandler + " - " + e);
                    }
                }

                // Invalid results and all other errors reach this point and wait before the next
                // attempt.
                await Task.Delay(CalculateBackoff(++errors));
                cancellationToken.ThrowIfCancellationRequested();
                repeatNum--;
            }

            // Reached only when every attempt failed or gave an invalid result.
            throw new FailedToDownloadException(ResultHandler.GetURLRequest().ToString());
        }

        /// <summary>
        /// Returns a random delay in milliseconds below floor((clamp(errors, 0, 5) + 2.5)^4.5). For
        /// example, 1 error gives under 280, 2 errors give under 869, and 5 or more give under
        /// about 8665.
        /// </summary>
        public int CalculateBackoff(int errors)
        {
            return new Random().Next(Mathf.FloorToInt(Mathf.Pow(Mathf.Clamp(errors, 0, 5) + 2.5f, 4.5f)));
        }
    }
}
