/*
 * Holds the raw bytes and status code of a download. Data is virtual so a subclass can derive the
 * bytes in another way.
 */
using System;
using Newtonsoft.Json;

namespace MapOperator.Runtime.Providers.Downloaders
{
    public class URLResponse
    {
        public readonly long Code;
        private readonly Byte[] _data;
        public virtual Byte[] Data => _data;

        public URLResponse(Byte[] data, long code)
        {
            _data = data;
            Code = code;
        }
    }
}
