using System;
using System.Numerics;
using Unity.Mathematics;

namespace MapOperator.Runtime.Utils.Math
{
	/// <summary>
	/// Precomputed float constants for use in math code.
	/// </summary>
	public static class MathfE
	{
		public const float SQRT05 = 0.70710677f; // sqrt(0.5) = 1.0 / sqrt(2.0)
		public const float SQRT2 = 1.4142135f; // sqrt(2.0) = 2.0 / sqrt(2.0)
		public const float SQRT5 = 2.236068f; // sqrt(5.0)
		public const float GOLDEN_ANGLE = 2.3999631f; // pi * (3 - sqrt(5)), in radians
	}
}
