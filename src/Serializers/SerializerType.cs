/*
 * Selects the serialization format: MessagePack or JSON.
 */
namespace MapOperator.Runtime.Serializers
{
	public enum SerializerType
	{
		MessagePack,
		Json
	}
}
