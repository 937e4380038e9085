/*
 * Looks up the PoiGroup for an OSM tag; the result may be null.
 */
using JetBrains.Annotations;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Utils.Async;

namespace MapOperator.Runtime.Providers.Poi
{
	public interface IUsedPoiProvider
	{
		[CanBeNull]
		public PoiGroup Get(OsmTag osmTag);
	}
}
