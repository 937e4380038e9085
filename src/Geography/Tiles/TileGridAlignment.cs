/*
 * Four corners a tile grid can be aligned to, combining left or right with top or bottom.
 */
using System;
using System.Collections.Concurrent;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Geography.Units;
using MapOperator.Runtime.MeshConstructors;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Geometry;
using UnityEngine;
using Object = UnityEngine.Object;

namespace MapOperator.Runtime.Geography.Tiles
{
	public enum TileGridAlignment
	{
		LeftTop,
		RightTop,

		LeftBottom,
		RightBottom
	}
}
