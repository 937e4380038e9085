/*
 * Response that carries a downloaded texture. Data encodes the texture to PNG afresh on each read,
 * and gives null when there is no texture.
 */
using UnityEngine;

namespace MapOperator.Runtime.Providers.Downloaders
{
    public class URLTextureResponse : URLResponse
    {
        public readonly Texture2D Texture2D;
        public override byte[] Data => Texture2D ? Texture2D.EncodeToPNG() : null;
        
        public URLTextureResponse(long code, Texture2D texture2D) : base(null, code)
        {
            Texture2D = texture2D;
        }
    }
}
