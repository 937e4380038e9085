/*
 * Pairs the parameters and directory parts of a download and decides whether a response counts as
 * valid. The texture variant accepts a response only when it is a texture response that holds a
 * texture.
 */
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Providers.Downloaders
{
    public class URLRequest
    {
        public readonly URLDirectory Directory;
        public readonly URLParameters Parameters;

        public URLRequest(URLParameters parameters, URLDirectory directory)
        {
            Parameters = parameters;
            Directory = directory;
        }
        
        public bool HasParametersUrl => Parameters != null;
        public bool HasDirectoryUrl => Directory != null;

        public virtual bool ValidateResponse(URLResponse response)
        {
            // A plain response passes only with non-empty data and status 200.
            return response != null && !response.Data.IsNullOrEmpty() && response.Code == 200;
        }
        
        public override string ToString()
        {
            if (!HasParametersUrl)
            {
                // Without parameters, the directory's request is shown, or a placeholder text when
                // there is no directory either.
                return "No parameters - " + (HasDirectoryUrl ? Directory.Request : "No directory");
            }
            
            return Parameters.Request;
        }

    }
    
    public class URLTextureRequest : URLRequest
    {
        public URLTextureRequest(URLParameters parameters, URLDirectory directory) : base(parameters, directory)
        {
        }

        /// <summary>
        /// Checks neither the status code nor the data. Any texture response whose texture is not
        /// null passes, using Unity's null check, which also treats a destroyed texture as null.
        /// </summary>
        public override bool ValidateResponse(URLResponse response)
        {
            if (response is URLTextureResponse textureResponse)
            {
                if (textureResponse.Texture2D == null)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }
    }
}
