/*
 * Converts between meters and world units at one zoom of a Mercator grid, and derives local scales
 * and speeds from that. Every conversion reads two values fixed by the constructor: meters per
 * unit and a meter scale multiplier. Vector and Meter3 overloads apply the float conversion on
 * each axis.
 */
using MapOperator.Runtime.Geography;
using UnityEngine;

namespace MapOperator.Runtime.Utils.Metrics
{
    public class MetricUnits
    {
        private readonly float _meterScale;
        /// <summary>
        /// Grid resolution at the zoom divided by tile size, e.g. 2 / 256 gives 0.0078125.
        /// </summary>
        private readonly double _metersPerUnit;


        public MetricUnits(MercatorGrid mercatorGrid, int zoom, float meterScale)
        {
            _metersPerUnit = mercatorGrid.Resolution(zoom) / mercatorGrid.TileSize;
            _meterScale = meterScale;
        }


        public Meter WorldUnitsToMeter(float worldUnits)
        {
            return new Meter((float) (worldUnits * _metersPerUnit) / _meterScale);
        }


        public Meter3 WorldUnitsToMeter(Vector3 worldUnits)
        {
            return new Meter3(WorldUnitsToMeter(worldUnits.x), WorldUnitsToMeter(worldUnits.y),
                WorldUnitsToMeter(worldUnits.z));
        }


        public float MeterToWorldUnits(Meter meters)
        {
            // With 0.5 meters per unit and scale 2, 10 meters gives 10 / 0.5 * 2 = 40 units.
            return (float) ((float) meters / _metersPerUnit) * _meterScale;
        }


        public Vector3 MeterToWorldUnits(Meter3 meters)
        {
            return new Vector3(MeterToWorldUnits(meters.x), MeterToWorldUnits(meters.y), MeterToWorldUnits(meters.z));
        }


        public Vector3 GetLocalScaleFromMeters(Meter meters, Bounds bounds)
        {
            return GetLocalScaleFromMeters(meters, bounds, Vector3.one);
        }


        public Vector3 GetLocalScaleFromMeters(Meter meters, Bounds bounds, Vector3 localScale)
        {
            float sizeInUnits = meters.AsWorldUnits(this);
            Vector3 oldSize = Vector3.Scale(localScale, bounds.size);
            // Only the height sets a uniform ratio, so proportions stay and the height matches the
            // target; a zero height gives infinity or NaN.
            float ratioY = sizeInUnits / oldSize.y;
            return new Vector3(ratioY, ratioY, ratioY);
        }


        public Vector3 GetLocalScaleFromMeters(Meter3 meters, Bounds bounds)
        {
            return GetLocalScaleFromMeters(meters, bounds, Vector3.one);
        }


        public Vector3 GetLocalScaleFromMeters(Meter3 meters, Bounds bounds, Vector3 localScale)
        {
            Vector3 size = MeterToWorldUnits(meters);
            Vector3 oldSize = Vector3.Scale(localScale, bounds.size);
            float ratioX = size.x / oldSize.x;
            float ratioY = size.y / oldSize.y;
            float ratioZ = size.z / oldSize.z;
            Vector3 ratios = new Vector3(ratioX, ratioY, ratioZ);
            // E.g. bounds x 2, scale 3, target 12 units: ratio 12 / 6 = 2, new scale 6.
            return Vector3.Scale(localScale, ratios);
        }


        public float KilometersPerHourToWorldUnitsPerSecond(float kmh)
        {
            return (float) (KmhToMs(kmh) / _metersPerUnit) * _meterScale;
        }


        public float KilometersPerHourToWorldUnits(float kmh)
        {
            // Meters per second times 3600 gives meters per hour, then converted like
            // MeterToWorldUnits.
            return (float) (KmhToMs(kmh) * 3600f / _metersPerUnit) * _meterScale;
        }


        public static float KmhToMs(float kmh)
        {
            // E.g. 36 km/h becomes 10 m/s.
            return kmh / 3.6f;
        }
    }
}
