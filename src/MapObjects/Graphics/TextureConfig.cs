/*
 * Holds serialized texture settings: resolution, pixel format, mip chain and linear color space,
 * exposed only through getters. The constructor overrides the field defaults of 512 and BGRA32.
 */
using System;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects.Graphics
{
    [Serializable]
    public class TextureConfig
    {
        [SerializeField] private bool mipChain;
        [SerializeField] private bool linear;
        [SerializeField] private int resolution = 512;
        [SerializeField] private TextureFormat format = TextureFormat.BGRA32;

        public TextureConfig(int resolution, TextureFormat format, bool mipChain, bool linear)
        {
            this.resolution = resolution;
            this.format = format;
            this.mipChain = mipChain;
            this.linear = linear;
        }
        
        public int Resolution => resolution;
        public TextureFormat TextureFormat => format;
        public bool MipChain => mipChain;
        public bool Linear => linear;
    }
}
