/*
 * Implemented by generators that receive a LandsDataGenerator through a write-only property.
 */
namespace MapOperator.Runtime.Generators.Interfaces
{
	public interface IOnLandGenerator
	{
		LandsDataGenerator LandsDataGenerator { set; }
	}
}
