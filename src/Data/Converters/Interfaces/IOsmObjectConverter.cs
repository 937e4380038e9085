/*
 * Converts one kind of OsmObject into IOsmData; contravariant in input, covariant in result.
 */
using MapOperator.Runtime.Data.ConvertedData.Interfaces;
using MapOperator.Runtime.Data.Dto;

namespace MapOperator.Runtime.Data.Converters.Interfaces
{
	public interface IOsmObjectConverter<in TOsmObject, out T> where TOsmObject : OsmObject where T : IOsmData
	{
		T Convert(TOsmObject obj);
	}
}
