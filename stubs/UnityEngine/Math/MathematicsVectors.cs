// Stand-in for Unity.Mathematics.float2/float3/float4: the code only names them in `using` aliases.
using System;

namespace Unity.Mathematics
{
    [Serializable]
    public struct float2
    {
        public float x, y;
    }

    [Serializable]
    public struct float3
    {
        public float x, y, z;
    }

    [Serializable]
    public struct float4
    {
        public float x, y, z, w;
    }
}
