/*
 * Saves a DataTile to a path and loads one from bytes, both asynchronously and both cancellable.
 */
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Geography.Tiles;


namespace MapOperator.Runtime.Serializers
{
	public interface IDataTileSerializer
	{
		public Task Serialize(DataTile obj, string path, CancellationToken cancellationToken);

		public Task<DataTile> Deserialize(byte[] data, CancellationToken cancellationToken);
	}
}
