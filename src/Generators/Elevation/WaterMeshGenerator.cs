/*
 * Adds one water surface over the whole tile grid when the land data has any area with a water
 * tag, and adds nothing otherwise. The mesh is centred on the grid bounds from the position mapper
 * and placed under the holder's WaterMesh parent, which the constructor resolves once.
 */
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Geography.Erros;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.MapObjects;
using MapOperator.Runtime.Utils;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using Stitchscape;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Logger = MapOperator.Runtime.Geography.Erros.Logger;

namespace MapOperator.Runtime.Generators.Elevation
{
	public class WaterMeshGenerator : MapObjectsGenerator
	{
		[GeneratorInject(false)] private readonly LandsDataGenerator _landsGenerator;
		[GeneratorInject(false)] private readonly WaterMeshConfig _config;
		[GeneratorInject(false)] private readonly TileGrid _tileGrid;
		[GeneratorInject(false)] private readonly IPositionMapper _positionMapper;

		private Transform _parent;

		protected override bool RunOnMainThread => true;

		public WaterMeshGenerator(MapObjectsHolder mapObjectsHolder) : base()
		{
			_parent = mapObjectsHolder.GetParent<WaterMesh>();
		}

		protected override Task GenerateAsync(CancellationToken token)
		{
			if (!_landsGenerator.GetLands(OsmTag.WaterTags).Any())
			{
				return Task.CompletedTask;
			}

			AddWaterMesh();

			return Task.CompletedTask;
		}

		private void AddWaterMesh()
		{
			var bounds =
				_tileGrid
					.GetGridBound(_positionMapper, true);

			// The scale is the bounds' size divided by ten, with Y forced to 1, e.g. 2000 by 1500
			// bounds give 200 and 150.
			var size = bounds
				.size
				.ToVector3XZ() / 10f;
			
			size.y = 1;
			
			var waterMesh = new WaterMesh(_config.Material,
				bounds.center.ToVector3XZ(),
				size);

			waterMesh.GameObjectParent = _parent;
			AddMapObject(waterMesh);
		}

		protected override MapObjectsGeneratorConfig GetConfig()
		{
			return _config;
		}
	}
}
