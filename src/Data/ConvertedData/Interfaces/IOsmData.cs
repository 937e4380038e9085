/*
 * Converted OSM data carrying two ids, Id and OsmId, and a dictionary of string tags.
 */
using System.Collections.Generic;
using MapOperator.Runtime.Utils.Extensions;


namespace MapOperator.Runtime.Data.ConvertedData.Interfaces
{
	public interface IOsmData
	{
		public long Id { get; }

		public long OsmId { get; }

		public Dictionary<string, string> Tags { get; }
	}
}
