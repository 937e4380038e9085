/*
 * Supplies a position as a Vector3.
 */
using UnityEngine;

namespace MapOperator.Runtime.Providers
{
	public interface IPositionProvider
	{
		public Vector3 GetPosition();
	}
}
