/*
 * Decodes encoded image bytes into a new Texture2D, destroying the texture and returning null when
 * decoding fails.
 */
using JetBrains.Annotations;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Visuals
{
    public class Texture2DUtils
    {
        public const int DEFAULT_TEXTURE_SIZE = 2; // The width and height are changed when loading the image.
        public static Texture2D FromBytes(byte[] bytes, TextureFormat format, bool mipChain)
        {
            var texture = new Texture2D(DEFAULT_TEXTURE_SIZE, DEFAULT_TEXTURE_SIZE, format, mipChain);
            if (texture.LoadImage(bytes))
            {
                return texture;
            }
            // Destroying the texture keeps a failed load from leaving an unreferenced texture
            // allocated.
            Object.Destroy(texture);
            return null;
        }
    }
}
