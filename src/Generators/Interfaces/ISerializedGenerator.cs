/*
 * Lets a generator save its state to bytes and restore it from them.
 */
namespace MapOperator.Runtime.Generators.Interfaces
{
	public interface ISerializedGenerator
	{
		byte[] SerializeGenerator();

		void DeserializeGenerator(byte[] bytes);
	}
}
