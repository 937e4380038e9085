/*
 * Asynchronously builds a MeshDraft; the token lets a caller cancel construction partway.
 */
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.ResultHandlers;
using MapOperator.Runtime.Utils.Async;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;

namespace MapOperator.Runtime.MeshConstructors.Interfaces
{
	public interface IMeshDraftConstructor
	{
		public Task<MeshDraft> ConstructAsync(CancellationToken cancellationToken);
	}
}
