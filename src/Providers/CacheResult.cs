/*
 * Result that also carries the exception that stopped a cache load; the exception-only constructor
 * always reports Error with default data.
 */
using System;
using MapOperator.Runtime.Data;

namespace MapOperator.Runtime.Providers
{
    public class CacheResult<T> : Result<T>
    {
        public readonly Exception Exception;
        
        public CacheResult(Exception exception) : base(default, ResponseStatus.Error)
        {
            Exception = exception;
        }

        public CacheResult(T data, ResponseStatus response) : base(data, response)
        {
        }
    }
}
