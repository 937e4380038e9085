/*
 * Gives the map bound as a Unity Rect.
 */
using UnityEngine;


namespace MapOperator.Runtime.Providers
{
	public interface IMapBoundProvider
	{
		public Rect GetBound();
	}
}
