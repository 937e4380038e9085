/*
 * Builds a request string from a base string and a query. The Builder gathers name=value pairs and
 * raw parameter strings, and Build joins the base and query into an immutable URLParameters.
 */
using System.Text;
using OsmSharp;

namespace MapOperator.Runtime.Providers.Downloaders
{
    public class URLParameters : IRequest
    {
        private URLParameters(string request)
        {
            Request = request;
        }
        
        public string Request { get; }
        
        public class Builder
        {
            private StringBuilder _parameters;
            private readonly string _request;

            public Builder(string request)
            {
                _request = request;
                _parameters = new StringBuilder();
            }

            public Builder AddParameter(string parameter, object value)
            {
                StartOrAppendParameters();
                // The value is turned into text with ToInvariantString, so the text does not
                // depend on the current culture.
                _parameters.Append(parameter).Append("=").Append(value.ToInvariantString());
                return this;
            }

            public Builder AddCustomParameters(string[] customParameters)
            {
                foreach (var str in customParameters)
                {
                    AddCustomParameter(str);
                }

                return this;
            }

            public Builder AddCustomParameter(string customParameter)
            {
                // Null or empty entries are skipped, so they add no separator.
                if (string.IsNullOrEmpty(customParameter)) return this;
                
                StartOrAppendParameters();
                _parameters.Append(customParameter);
                return this;
            }


            /// <summary>
            /// The first parameter swaps the empty builder for one holding "?", and each later
            /// parameter is preceded by "&amp;". Adding a=1 then b=2 to "x" gives "x?a=1&amp;b=2".
            /// </summary>
            private void StartOrAppendParameters()
            {
                if (_parameters.Length == 0)
                {
                    _parameters = new StringBuilder("?");
                    return;
                }

                _parameters.Append("&");
            }
            
            public URLParameters Build()
            {
                // With no parameters the base request comes back unchanged.
                return new URLParameters(_request + _parameters);
            }
        }
    }
}
