/*
 * Noise source with settable frequency, amplitude and offset that samples in one to three
 * dimensions and can be reseeded.
 */
using UnityEngine;

namespace MapOperator.Runtime.Utils.Math.Noises
{
	public interface INoise
	{
		float Frequency { get; set; }

		float Amplitude { get; set; }

		Vector3 Offset { get; set; }

		float Sample1D(float x);

		float Sample2D(float x, float y);

		float Sample3D(float x, float y, float z);

		void UpdateSeed(int seed);
	}
}
