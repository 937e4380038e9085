/*
 * A named group of tag patterns with a banner name. Contains is true when any pattern in Tags
 * matches the tag, with the pattern's wildcards applied.
 */
using System;

namespace MapOperator.Runtime.Data
{
	[Serializable]
	public class PoiGroup
	{
		public string Name;
		public string BannerName;
		public OsmTag[] Tags;
		
		public bool Contains(OsmTag tag)
		{
			foreach (OsmTag other in Tags)
			{
				if (other.Equals(tag))
				{
					return true;
				}
			}

			return false;
		}
	}
}
