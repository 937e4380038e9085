/*
 * Serializable pair of an OSM object and an optional map object, which may be null.
 */
using JetBrains.Annotations;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.MapObjects;

namespace MapOperator.Runtime.MapEditor
{
	[System.Serializable]
	public struct MapObjectData
	{
		public OsmObject OsmObject;

		[CanBeNull]
		public MapObject MapObject;
	}
}
