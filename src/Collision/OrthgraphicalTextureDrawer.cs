/*
 * Builds orthographic projections sized either to the whole tile grid or to one tile, and hands
 * out MapCommandBuffer objects that render meshes from straight above into a temporary render
 * texture. A caller gets a buffer, queues meshes with DrawMesh, runs ExecuteCommandBuffer, reads
 * the returned texture, and then calls Dispose, which releases that texture. Every tile is given
 * the size of the zero tile.
 */
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using UnityEngine;
using UnityEngine.Rendering;

namespace MapOperator.Runtime.Collision
{
	public class OrthographicalTextureDrawer
	{
		private readonly TileGrid _tileGrid;

		private Matrix4x4 _orthoMapMatrix;

		private Matrix4x4 _orthoTileMatrix;

		private float _tileSize;

		public OrthographicalTextureDrawer(TileGrid tileGrid, IPositionMapper positionMapper)
		{
			_tileGrid = tileGrid;

			CreateCameraMatrices(tileGrid, positionMapper);
		}

		private void CreateCameraMatrices(TileGrid tileGrid, IPositionMapper positionMapper)
		{
			_tileSize = positionMapper.GetUnityTileSize(tileGrid.ZeroTile.GetTsmCoordinate());

			float halfOfTile = _tileSize * 0.5f;
			// For a 4 by 2 grid of 100-unit tiles this gives half extents of 200 and 100.
			var halfWidth = tileGrid.Width * halfOfTile;
			var halfHeight = tileGrid.Height * halfOfTile;
			// Volume framing the whole grid, width by height; far plane 1e7 keeps all heights in view.
			_orthoMapMatrix = Matrix4x4.Ortho(-halfWidth, halfWidth, -halfHeight, halfHeight, 0, 1e7f);
			// Spans one tile, for buffers centred on a single tile.
			_orthoTileMatrix = Matrix4x4.Ortho(-halfOfTile, halfOfTile, -halfOfTile, halfOfTile, 0, 1e7f);
		}

		public MapCommandBuffer GetCommandBuffer(UnityTile unityTile, int width, int height)
		{
			return new MapCommandBuffer(_orthoTileMatrix, unityTile.GetWorldPosition(_tileSize), width, height);
		}

		public MapCommandBuffer GetCommandBuffer(int widthPerTile, int heightPerTile)
		{
			// Pixel size scales with the grid: 512 pixels per tile on a 4-tile-wide grid gives
			// 2048.
			var width = widthPerTile * _tileGrid.Width;
			var height = heightPerTile * _tileGrid.Height;

			// The centre sits at half the grid's extent, so the map volume covers X and Z from 0
			// to the grid size; with 4 tiles of 100 units, centre X is 200 and the view spans 0 to
			// 400.
			return new MapCommandBuffer(_orthoMapMatrix,
				new Vector3((_tileSize * _tileGrid.Width) * 0.5f, 0, (_tileSize * _tileGrid.Height) * 0.5f), width,
				height);
		}
	}

	/// <summary>
	/// Owns a temporary render texture, a command buffer and its default material; Dispose releases
	/// them, so the returned texture is only valid until Dispose.
	/// </summary>
	public class MapCommandBuffer : System.IDisposable
	{
		private readonly CommandBuffer _commandBuffer;

		private readonly RenderTexture _renderTexture;

		private readonly Material _spriteDefaultMat;

		public MapCommandBuffer(Matrix4x4 cameraMatrix, Vector3 cameraCenter, int width, int height)
		{
			_commandBuffer = new CommandBuffer();

			// Taken from Unity's temporary pool; Dispose hands it back with ReleaseTemporary.
			_renderTexture = RenderTexture.GetTemporary(width, height);

			PrepareCommandBuffer(cameraMatrix, cameraCenter);

			_spriteDefaultMat = new Material(Shader.Find("Sprites/Default")) { color = Color.white };
		}

		private void PrepareCommandBuffer(Matrix4x4 cameraMatrix, Vector3 center)
		{
			// Euler(90, 0, 0) turns forward into straight down and up into world forward, so the
			// eye sits 1000 units above the centre, looking down with +Z at the top of the image.
			Matrix4x4 lookAt = Matrix4x4.LookAt(center - (Quaternion.Euler(90, 0, 0) * Vector3.forward * 1000f),
				center + (Quaternion.Euler(90, 0, 0) * Vector3.forward),
				Quaternion.Euler(90, 0, 0) * Vector3.up);

			// LookAt gives a camera-to-world matrix facing +Z; its inverse with Z negated gives
			// the view matrix Unity expects, which looks down -Z.
			Matrix4x4 view = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(1, 1, -1)) * lookAt.inverse;

			_commandBuffer.Clear();
			_commandBuffer.SetRenderTarget(_renderTexture);
			// Clearing to transparent leaves red at zero wherever no mesh is drawn, and
			// CollisionGrid reads zero red as free.
			_commandBuffer.ClearRenderTarget(true, true, Color.clear);

			_commandBuffer.SetViewProjectionMatrices(view, cameraMatrix);
		}

		public void DrawMesh(Mesh mesh, Vector3 pos, Quaternion rotation, Vector3 scale, Material mat = null)
		{
			var trs = Matrix4x4.TRS(pos, rotation, scale);

			_commandBuffer.DrawMesh(mesh, trs, mat == null ? _spriteDefaultMat : mat);
		}

		public RenderTexture ExecuteCommandBuffer()
		{
			UnityEngine.Graphics.ExecuteCommandBuffer(_commandBuffer);

			return _renderTexture;
		}

		public void Dispose()
		{
			_commandBuffer?.Dispose();
			RenderTexture.ReleaseTemporary(_renderTexture);
			Object.Destroy(_spriteDefaultMat);
		}
	}
}
