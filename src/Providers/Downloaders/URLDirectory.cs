/*
 * Builds a relative request path from directories and a file name. For example,
 * Builder("tile.png").AddDirectory("a").AddDirectory("b").Build() gives "a/b/tile.png", and with
 * no directories the result is just the file name.
 */
using System.Text;

namespace MapOperator.Runtime.Providers.Downloaders
{
    public class URLDirectory : IRequest
    {
        public class Builder
        {
            private readonly string _fileName;
            private readonly StringBuilder _path;

            public Builder(string fileName)
            {
                _fileName = fileName;
                _path = new StringBuilder();
            }

            public Builder AddDirectory(string directory)
            {
                // Each directory gets a trailing slash, so directories must be added in path
                // order.
                _path.Append(directory).Append("/");
                return this;
            }

            public URLDirectory Build()
            {
                return new URLDirectory(_path + _fileName);
            }
        }

        private URLDirectory(string request)
        {
            Request = request;
        }

        public string Request { get; }
    }
}
