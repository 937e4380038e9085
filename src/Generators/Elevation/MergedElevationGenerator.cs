/*
 * Merges the Unity terrain heightmaps of all tiles into one normalised elevation matrix, lets
 * callers read, edit and smooth it in world or grid coordinates, and writes it back to the tiles.
 * GenerateAsync builds the tile array from ElevationTilesGenerator, takes map and border sizes
 * from tile [0, 0] and the TileGrid, then stitches the tiles and copies their heights into the
 * matrix. Every other member reads _elevationMatrix, so that run must come first.
 * SetTerrainElevationValues pushes edited heights back using the inverse of the merge mapping.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Utils;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using Stitchscape;
using UnityEngine;
using Math = System.Math;
using Vector3 = UnityEngine.Vector3;

namespace MapOperator.Runtime.Generators.Elevation
{
	public class MergedElevationGenerator : Generator, IHasResult<ElevationTile[,]>
	{
		[GeneratorInject(false)] private readonly TileGrid _tileGrid;
		[GeneratorInject(false)] private readonly ElevationTilesGenerator _elevationTilesGenerator;

		/// <summary>
		/// Tile array from Stitch.Autofill; its two indices fix the block placement used by the
		/// merge and by the write-back.
		/// </summary>
		private ElevationTile[,] _terrains;
		/// <summary>
		/// Holds normalised heightmap values; the getters multiply by _maxHeight and the setter
		/// divides by it. The first index follows world X and the second world Z, matching
		/// GetGridPointForWorldPosition.
		/// </summary>
		private float[,] _elevationMatrix;

		private float _tileSize;

		/// <summary>
		/// Read from tile [0, 0] only, so this one vertical scale converts the normalised heights
		/// of every tile.
		/// </summary>
		private float _maxHeight;
		private float _mapWidth;
		private float _mapHeight;
		/// <summary>
		/// World offset of the inner map from the bordered grid's corner: the number of border
		/// tiles times the tile size.
		/// </summary>
		private float _borderWidth;
		private float _borderHeight;

		/// <summary>
		/// TerrainData is read and written here, which Unity allows only on the main thread.
		/// </summary>
		protected override bool RunOnMainThread => true;

		public float[,] ElevationMatrix => _elevationMatrix;

		public float MaxHeight => _maxHeight;

		public ElevationTile[,] Terrains => _terrains;

		public float? MinWaterHeight { get; set; }

		protected override Task GenerateAsync(CancellationToken token)
		{
			CollectTerrains();
			SetMapValues();

			MergeElevationValues(_terrains);

			Progress = 1.0f;

			return Task.CompletedTask;
		}

		public ElevationTile[,] GetResult()
		{
			return _terrains;
		}

		private void CollectTerrains()
		{
			var terrains = _elevationTilesGenerator.GetResult();
			_terrains = Stitch.Autofill(terrains);
		}

		private void SetMapValues()
		{
			_tileSize = _terrains[0, 0].Size;
			_maxHeight = _terrains[0, 0].TerrainData.size.y;
			_mapWidth = _tileSize * _tileGrid.WidthWithBorder;
			_mapHeight = _tileSize * _tileGrid.HeightWithBorder;

			_borderWidth = _tileGrid.BorderSize.x * _tileSize;
			_borderHeight = _tileGrid.BorderSize.y * _tileSize;
		}

		private void MergeElevationValues(ElevationTile[,] terrains)
		{
			int tileRes = terrains[0, 0].TerrainData.heightmapResolution;
			// One tileRes-square block per tile, e.g. 2x2 tiles at resolution 33 give a 66x66
			// matrix.
			_elevationMatrix = new float[tileRes * terrains.GetLength(0), tileRes * terrains.GetLength(1)];
			
			Stitch.StitchTerrains(terrains, 0.7f, 0.5f);

			for (int x = 0; x < terrains.GetLength(1); x++)
			{
				for (int y = 0; y < terrains.GetLength(0); y++)
				{
					// Tile columns are read in reverse, so x = 0 takes the last column. With 2x2
					// tiles and tileRes 33, tile [1, 0] is visited at y = 1, x = 1 and fills
					// matrix rows 33..65 and columns 33..65.
					var heights = terrains[y, terrains.GetLength(1) - 1 - x].TerrainData
						.GetHeights(0, 0, tileRes, tileRes);

					for (int ex = 0; ex < heights.GetLength(0); ex++)
					{
						for (int ey = 0; ey < heights.GetLength(1); ey++)
						{
							// GetHeights returns [row, column]; swapping ey and ex transposes each
							// block, so the matrix's first axis follows the heightmap's columns.
							_elevationMatrix[ex + y * tileRes, ey + x * tileRes] = heights[ey, ex];
						}
					}
				}
			}
		}

		/// <summary>
		/// One 3x3 blend pass: each interior cell becomes half its own value plus half the mean of
		/// its eight neighbours, e.g. 0.4 with all neighbours at 0.6 gives 0.3 + 0.2 = 0.5. It
		/// reads only the old matrix, so the scan order does not matter, and edge cells are copied
		/// unchanged.
		/// </summary>
		public void SmoothTerrainData()
		{
			var newData = new float[_elevationMatrix.GetLength(0), _elevationMatrix.GetLength(1)];

			for (int i = 0; i < newData.GetLength(0); i++)
			{
				for (int j = 0; j < newData.GetLength(1); j++)
				{
					if (i > 0 && i < newData.GetLength(0) - 1 && j > 0 && j < newData.GetLength(1) - 1)
					{
						float heights =
							_elevationMatrix[i + 1, j + 1] +
							_elevationMatrix[i - 1, j + 1] +
							_elevationMatrix[i, j + 1] +

							_elevationMatrix[i + 1, j - 1] +
							_elevationMatrix[i - 1, j - 1] +
							_elevationMatrix[i, j - 1] +

							_elevationMatrix[i + 1, j] +
							_elevationMatrix[i - 1, j];

						float avg = heights / 8f * 0.5f;
						newData[i, j] = avg + _elevationMatrix[i, j] * 0.5f;
					}
					else
					{
						newData[i, j] = _elevationMatrix[i, j];
					}
				}
			}

			_elevationMatrix = newData;
		}

		/// <summary>
		/// Uses the same reversed column index and transpose as MergeElevationValues, so each block
		/// returns to the tile it came from and edits made through the setters reach the terrain.
		/// The tiles are stitched again afterwards.
		/// </summary>
		public void SetTerrainElevationValues()
		{
			int tileRes = _terrains[0, 0].TerrainData.heightmapResolution;

			for (int x = 0; x < _terrains.GetLength(1); x++)
			{
				for (int y = 0; y < _terrains.GetLength(0); y++)
				{
					var normMapValues = new float[tileRes, tileRes];

					for (int ex = 0; ex < normMapValues.GetLength(0); ex++)
					{
						for (int ey = 0; ey < normMapValues.GetLength(1); ey++)
						{
							normMapValues[ey, ex] = _elevationMatrix[ex + y * tileRes, ey + x * tileRes];
						}
					}

					_terrains[y, _terrains.GetLength(1) - 1 - x].TerrainData.SetHeights(0, 0,
						normMapValues);
				}
			}

			Stitch.StitchTerrains(_terrains, 0.03f, 0.5f);
		}

		public bool GetElevationForPoint(Vector3 point, out float height)
		{
			height = 0.0f;

			if (!GetGridPointForWorldPosition(point, out var gridPoint))
			{
				return false;
			}

			return GetElevationForPoint(gridPoint, out height);
		}

		public bool GetElevationForPoint(Vector2Int point, out float height)
		{
			if (_elevationMatrix.IsInBounds(point))
			{
				height = _elevationMatrix[point.x, point.y] * _maxHeight;
				return true;
			}

			height = 0;
			return false;
		}

		public void SetElevationForPoint(Vector2Int point, float height)
		{
			if (ElevationMatrix.IsInBounds(point))
			{
				// Stores a normalised value, e.g. 250 with MaxHeight 500 stores 0.5; a zero
				// MaxHeight stores the value as given. Points outside the matrix are ignored.
				height = MaxHeight == 0.0f ? (height / 1.0f) : (height / MaxHeight);
				_elevationMatrix[point.x, point.y] = height;
			}
		}

		/// <summary>
		/// Shifts by the border so the bordered corner is 0, normalises by the bordered map size,
		/// then scales and rounds to matrix size. Example: tile size 100, WidthWithBorder 4, one
		/// border tile, matrix length 132: x = 60 gives 160 / 400 = 0.4, and 52.8 rounds to 53.
		/// Outside [0, 1) it returns false, or with clamp pulls the value just under 1.
		/// </summary>
		public bool GetGridPointForWorldPosition(Vector3 pos, out Vector2Int gridPos, bool clamp = false)
		{
			var fixedPos = pos + new Vector3(_borderWidth, 0.0f, _borderHeight);
			var normPos = new Vector3(fixedPos.x / _mapWidth, 0.0f, fixedPos.z / _mapHeight);

			if (normPos.x < 0.0f || normPos.x >= 1.0f || normPos.z < 0.0f || normPos.z >= 1.0f)
			{
				gridPos = Vector2Int.zero;

				if (!clamp)
				{
					return false;
				}

				normPos.x = Mathf.Clamp(normPos.x, 0.0f, 0.9999f);
				normPos.z = Mathf.Clamp(normPos.z, 0.0f, 0.9999f);
			}

			gridPos = new Vector2Int(Mathf.RoundToInt(normPos.x * _elevationMatrix.GetLength(0)),
				Mathf.RoundToInt(normPos.z * _elevationMatrix.GetLength(1)));

			return true;
		}


		/// <summary>
		/// Inverse of GetGridPointForWorldPosition without rounding and with Y always 0; in the
		/// example above, cell 53 maps back to about 60.6.
		/// </summary>
		public Vector3 GetWorldPointForGridPosition(Vector2Int gridPos)
		{
			float scl = 1.0f;
			var normPos = new Vector3(gridPos.x * scl / _elevationMatrix.GetLength(0), 0.0f,
				gridPos.y * scl / _elevationMatrix.GetLength(1));
			return new Vector3(normPos.x * _mapWidth, 0.0f, normPos.z * _mapHeight) -
			       new Vector3(_borderWidth, 0.0f, _borderHeight);
		}

		/// <summary>
		/// Chebyshev distance, the larger axis difference, which is the step count GridLine needs.
		/// </summary>
		public int DiagonalDistance(Vector2Int p0, Vector2Int p1)
		{
			int dx = p1.x - p0.x;
			int dy = p1.y - p0.y;
			return Math.Max(Math.Abs(dx), Math.Abs(dy));
		}

		/// <summary>
		/// Gives an empty list when either end lies off the map, because this conversion does not
		/// clamp.
		/// </summary>
		public List<Vector2Int> GridLineFromWorldPos(Vector3 pos0, Vector3 pos1)
		{
			if (GetGridPointForWorldPosition(pos0, out var p0) &&
			    GetGridPointForWorldPosition(pos1, out var p1))
			{
				return GridLine(p0, p1);
			}

			return new List<Vector2Int>();
		}

		/// <summary>
		/// Samples dist + 1 evenly spaced points and rounds each one, giving both endpoints with
		/// 8-connected cells between them. For (0, 0) to (3, 1), t = 0, 1/3, 2/3, 1 gives (0, 0),
		/// (1, 0), (2, 1), (3, 1). Equal points yield a single cell.
		/// </summary>
		public List<Vector2Int> GridLine(Vector2Int p0, Vector2Int p1)
		{
			var points = new List<Vector2Int>();

			int dist = DiagonalDistance(p0, p1);
			for (int step = 0; step <= dist; step++)
			{
				float t = dist == 0 ? 0.0f : (float)step / dist;
				points.Add(RoundPoint(LerpPoint(p0, p1, t)));
			}

			return points;
		}

		public Vector2Int RoundPoint(Vector2 p)
		{
			return new Vector2Int(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y));
		}

		public Vector2 LerpPoint(Vector2 p0, Vector2 p1, float t)
		{
			return new Vector2(Lerp(p0.x, p1.x, t), Lerp(p0.y, p1.y, t));
		}

		public float Lerp(float start, float end, float t)
		{
			return start + t * (end - start);
		}

		/// <summary>
		/// Scans the bounding box clamped to the map and keeps cells whose world position lies
		/// inside the polygon. Returns false only when the box has no width in cells on an axis.
		/// Polygons with two or fewer nodes give an empty list but still return true.
		/// </summary>
		public bool GetGridPointsForPolygon(Polygon polygon, out List<Vector2Int> result)
		{
			result = new List<Vector2Int>();

			const bool clampToMap = true;

			var b = polygon.AABB;

			if (GetGridPointForWorldPosition(new Vector3(b.xMin, 0.0f, b.yMin), out var p0, clampToMap) &&
			    GetGridPointForWorldPosition(new Vector3(b.xMax, 0.0f, b.yMax), out var p1, clampToMap))
			{
				if (p0.x >= p1.x || p0.y >= p1.y)
				{
					return false;
				}

				for (int ix = p0.x; ix <= p1.x; ix++)
				{
					for (int iy = p0.y; iy <= p1.y; iy++)
					{
						var wp = GetWorldPointForGridPosition(new Vector2Int(ix, iy));

						if (polygon.Nodes.Count > 2)
						{
							if (polygon.Contains(wp.ToVector2XZ(), true))
							{
								result.Add(new Vector2Int(ix, iy));
							}
						}
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Rasterises each edge; the hash set drops cells shared by neighbouring edges, so the list
		/// has no duplicates and no set order. Edges with an end off the map add nothing, and the
		/// method always returns true.
		/// </summary>
		public bool GetGridPointsForPolygonSegments(Polygon polygon, out List<Vector2Int> result)
		{
			var pointsHash = new HashSet<Vector2Int>();

			foreach (var polyEdge in polygon.GetEdges(true))
			{
				var edgePoints = GridLineFromWorldPos(polyEdge.a.ToVector3XZ(), polyEdge.b.ToVector3XZ());

				foreach (var edgePoint in edgePoints)
				{
					pointsHash.Add(edgePoint);
				}
			}


			result = pointsHash.ToList();

			return true;
		}

		/// <summary>
		/// Smooths each cell of the 5x5 block in turn and in place, so later cells average values
		/// already changed by this call.
		/// </summary>
		public void SmoothNeighbours(Vector2Int point)
		{
			for (int x = -2; x <= 2; x++)
			{
				for (int y = -2; y <= 2; y++)
				{
					SetNeighbour(point, new Vector2Int(y, x));
				}
			}
		}

		public void SetNeighbour(Vector2Int point, Vector2Int offset)
		{
			SmoothTerrain(point + offset);
		}

		/// <summary>
		/// Replaces the cell with the mean of its in-bounds 3x3 neighbourhood including itself,
		/// which is 9 cells inside the matrix and 4 at a corner.
		/// </summary>
		public void SmoothTerrain(Vector2Int point)
		{
			if (!_elevationMatrix.IsInBounds(point))
			{
				return;
			}

			var sum = 0.0f;
			int n = 0;
			for (int x = -1; x <= 1; x++)
			{
				for (int y = -1; y <= 1; y++)
				{
					if (_elevationMatrix.IsInBounds(point.x + y, point.y + x))
					{
						sum += _elevationMatrix[point.x + y, point.y + x];
						n++;
					}
				}
			}

			if (n > 0)
			{
				_elevationMatrix[point.x, point.y] = sum / n;
			}
		}
	}
}
