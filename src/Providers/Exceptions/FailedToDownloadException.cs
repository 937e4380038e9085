/*
 * Exception for a request that could not be fulfilled; Code carries the response code seen last,
 * or 0 when there was none.
 */
using System;
using System.Linq;
using MapOperator.Runtime.Utils.Extensions;

namespace MapOperator.Runtime.Providers.Exceptions
{
    public class FailedToDownloadException : Exception
    {
        public FailedToDownloadException(string url, long code = 0) : base($"Failed to download file from request - {url} Code: {code}")
        {
            Code = code;
        }

        public long Code { get; private set; }
    }
}
