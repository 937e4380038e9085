using System;

namespace MapOperator.Runtime.Utils.Extensions
{
    /// <summary>
    /// Lets files that import this namespace but not System deconstruct a System.Tuple, as in
    /// var (position, rotation, scale) = transform.
    /// </summary>
    public static class TupleExtensions
    {
        public static void Deconstruct<T1, T2, T3>(this Tuple<T1, T2, T3> tuple, out T1 item1, out T2 item2, out T3 item3)
        {
            item1 = tuple.Item1;
            item2 = tuple.Item2;
            item3 = tuple.Item3;
        }
    }
}
