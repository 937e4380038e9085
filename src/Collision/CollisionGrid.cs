/*
 * Keeps a width-by-height grid of blocked flags over the world XZ plane and answers whether an
 * axis-aligned rectangle overlaps any blocked cell. Cells become blocked from the red channel of a
 * rendered texture, from a rectangle or from a rotated box. No method clears a cell, so each fill
 * or block only adds to what earlier calls set. World positions map to cells through GridHelper
 * with one cell size, fixed at construction from the width and the world size.
 */
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using Utilities.Grids;
using UnityEngine;
using UnityEngine.Experimental.Rendering;

namespace MapOperator.Runtime.Collision
{
	public class CollisionGrid
	{
		private readonly int _width;

		private readonly int _height;

		private readonly float _cellSize;

		/// <summary>
		/// Indexed [x, z]; true marks a blocked cell.
		/// </summary>
		private readonly bool[,] _collisionGrid;

		public CollisionGrid(int width, int height, float worldSize)
		{
			_width = width;
			_height = height;

			_cellSize = GridHelper.CalculateCellSize(width, worldSize);

			_collisionGrid = new bool[width, height];
		}

		public void DrawGizmo()
		{
			for (int x = 0; x < _width; x++)
			{
				for (int z = 0; z < _height; z++)
				{
					Gizmos.color = _collisionGrid[x, z] ? Color.red : Color.green;
					Gizmos.DrawCube(GridHelper.CellToWorldPosition(x, z, _cellSize), Vector3.one * _cellSize);
				}
			}
		}


		public void FillCollisionGrid(RenderTexture renderTexture)
		{
			var texture = new Texture2D(renderTexture.width, renderTexture.height, renderTexture.graphicsFormat,
				TextureCreationFlags.None);
			// ReadPixels copies from the active render texture, so that texture is made active
			// just before the read and reset to null after it.
			RenderTexture.active = renderTexture;
			texture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
			texture.Apply();
			RenderTexture.active = null;

			FillCollisionGrid(texture.GetPixels32());
			// GetPixels32 has already copied the pixels into a managed array, so the temporary
			// texture can be destroyed here.
			Object.Destroy(texture);
		}

		public void FillCollisionGrid(Color32[] pixels)
		{
			for (var i = 0; i < pixels.Length; i++)
			{
				// A pixel with zero red leaves its cell as it was.
				if (pixels[i].r <= 0)
				{
					continue;
				}

				Cell cell = GridHelper.IndexToCell(i, _cellSize, _width);

				_collisionGrid[cell.X, cell.Y] = true;
			}
		}


		public bool IsColliding(Rect rect)
		{
			Cell minCell = GridHelper.WorldToCellPosition(rect.min.ToVector3XZ(), _cellSize);
			Cell maxCell = GridHelper.WorldToCellPosition(rect.max.ToVector3XZ(), _cellSize);

			// When the min corner maps outside the grid, the rectangle counts as colliding, so a
			// rectangle that starts off the grid is rejected.
			if (GridHelper.IsOutOfBound(minCell, _width, _height))
			{
				return true;
			}

			for (var i = minCell.X; i < maxCell.X; i++)
			{
				for (var j = minCell.Y; j < maxCell.Y; j++)
				{
					// Cells past the grid further into the rectangle are skipped, not treated as
					// blocked.
					if (GridHelper.IsOutOfBound(i, j, _width, _height))
					{
						continue;
					}

					if (_collisionGrid[i, j])
					{
						return true;
					}
				}
			}

			return false;
		}

		public void Block(Rect rect)
		{
			Cell minCell = GridHelper.WorldToCellPosition(rect.min.ToVector3XZ(), _cellSize);
			Cell maxCell = GridHelper.WorldToCellPosition(rect.max.ToVector3XZ(), _cellSize);


			for (var i = minCell.X; i < maxCell.X; i++)
			{
				for (var j = minCell.Y; j < maxCell.Y; j++)
				{
					if (GridHelper.IsOutOfBound(i, j, _width, _height))
					{
						continue;
					}

					_collisionGrid[i, j] = true;
				}
			}
		}

		/// <summary>
		/// Marks cells whose world position falls inside the rotated box, scanning a square that is
		/// twice the larger extent in each direction.
		/// </summary>
		public void Block(Vector2 origin, Vector2 extend, float rotationInDegrease)
		{
			var box = new Box2D(origin, extend, rotationInDegrease);
			// With extend (3, 5) reach is 10, so a 20 by 20 world square centred on origin is
			// scanned.
			var reach = Mathf.Max(extend.x, extend.y) * 2;

			Cell minCell = GridHelper.WorldToCellPosition(
				new Vector3(origin.x - reach, 0, origin.y - reach), _cellSize);
			Cell maxCell = GridHelper.WorldToCellPosition(
				new Vector3(origin.x + reach, 0, origin.y + reach), _cellSize);

			for (var i = minCell.X; i < maxCell.X; i++)
			{
				for (var j = minCell.Y; j < maxCell.Y; j++)
				{
					if (GridHelper.IsOutOfBound(i, j, _width, _height))
					{
						continue;
					}

					// Only the cell's world position is tested, so a cell the box covers partly
					// stays free if that point lies outside the box.
					if (box.Contains(GridHelper.CellToWorldPosition(i, j, _cellSize).ToVector2XZ()))
					{
						_collisionGrid[i, j] = true;
					}
				}
			}
		}
	}
}
