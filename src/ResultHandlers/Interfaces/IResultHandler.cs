namespace MapOperator.Runtime.ResultHandlers.Interfaces
{
	/// <summary>
	/// A handler that both downloads a result and reads and names its cache file.
	/// </summary>
	public interface IResultHandler<T> : IServerResultHandler<T>, ICacheResultHandler<T>
	{
	}
}
