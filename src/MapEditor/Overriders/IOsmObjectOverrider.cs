/*
 * Overrides an OsmObject using a second OsmObject passed as data.
 */
using MapOperator.Runtime.Data.Dto;

namespace MapOperator.Runtime.MapEditor.Overriders
{
	public interface IOsmObjectOverrider
	{
		void Override(OsmObject osmObject, OsmObject data);
	}
}
