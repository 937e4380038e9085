/*
 * Scene component that serves the terrain assigned in the Inspector, returning an already
 * completed task with an Ok result and ignoring the cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data;
using UnityEngine;
using UnityEngine.Rendering;

namespace MapOperator.Runtime.Providers.Objects
{
    public class TerrainProvider : MonoBehaviour, IProvider<Terrain>
    {
        [SerializeField] private Terrain terrain;
        public TextAsset data;

        public Task<IResult<Terrain>> GetResultAsync(CancellationToken token)
        {
            return Task.FromResult<IResult<Terrain>>(new Result<Terrain>(terrain, ResponseStatus.Ok));
        }
    }
}
