/*
 * Tile at Tx, Ty and zoom that gives its coordinate in the TMS scheme or the Google scheme.
 */
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Geography.Units;
using MapOperator.Runtime.Serializers;
using MapOperator.Runtime.Utils.Async;
using MapOperator.Runtime.Utils.Extensions;
using UnityEngine;

namespace MapOperator.Runtime.Geography.Tiles
{
	public interface IGeoTile
	{
		public int Tx { get; }

		public int Ty { get; }

		public int Zoom { get; }

		Coordinates.TmsGeoTileCoordinate GetTsmCoordinate();

		/// <summary>
		/// Google numbering counts rows from the top, TMS numbering from the bottom.
		/// </summary>
		Coordinates.GoogleGeoTileCoordinate GetGoogleCoordinate();
	}
}
