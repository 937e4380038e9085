/*
 * String-keyed store whose get, add and remove each report success.
 */
namespace MapOperator.Runtime.Databases
{
	public interface IDatabase<T>
	{
		bool TryGet(string id, out T obj);


		bool Add(string id, T obj);


		bool Remove(string id);
	}
}
