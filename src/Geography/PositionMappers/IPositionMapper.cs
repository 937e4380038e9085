/*
 * Maps geo-meter coordinates to Unity world positions and back, reports a TMS tile's size in Unity
 * units, and holds settable metric units.
 */
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Utils.Math;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.Geography.PositionMappers
{
	public interface IPositionMapper
	{
		MetricUnits MetricUnits { get; set; }

		Vector3 ToUnitySpace(GeoMetersCoordinates geoMetersCoordinates);

		GeoMetersCoordinates ToGeoMeterCoordinate(Vector3 position);

		float GetUnityTileSize(TmsGeoTileCoordinate coordinate);
	}
}
