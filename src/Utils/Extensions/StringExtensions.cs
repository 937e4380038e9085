namespace MapOperator.Runtime.Utils.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// 32-bit FNV-1a over the UTF-16 code units, so the value is the same in every process,
        /// unlike string.GetHashCode. Never 0, so it can seed Unity.Mathematics.Random directly.
        /// </summary>
        public static uint GetDeterministicHashCode(this string text)
        {
            const uint offsetBasis = 2166136261;
            const uint prime = 16777619;

            uint hash = offsetBasis;
            foreach (char c in text ?? string.Empty)
            {
                hash = (hash ^ (byte)c) * prime;
                hash = (hash ^ (byte)(c >> 8)) * prime;
            }

            return hash == 0 ? 1 : hash;
        }
    }
}
