/*
 * Drives a server request: builds the URLRequest, converts the URLResponse into T, validates that
 * result, and gives a repeat count.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.Utils.Async;
using UnityEngine;
using UnityEngine.Networking;


namespace MapOperator.Runtime.ResultHandlers.Interfaces
{
	public interface IServerResultHandler<T>
	{
		int RepeatNum { get; }

		Task<T> ProcessURLResponse(URLResponse response, CancellationToken cancellationToken);

		public URLRequest GetURLRequest();

		ValueTask<bool> ValidateResult(T result);
	}
}
