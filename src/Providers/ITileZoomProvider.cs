/*
 * Reports three tile zoom levels: the highest, the lowest and a current one.
 */
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Utils.Attributes;


namespace MapOperator.Runtime.Providers
{
	public interface ITileZoomProvider
	{
		public int GetHighestTileZoom();

		public int GetLowestTileZoom();

		public int GetTileZoom();
	}
}
