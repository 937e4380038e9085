/*
 * Generic base for tile types that keeps x, y and zoom. It builds a parent of the derived type T
 * through reflection and walks up step by step to reach an ancestor at a chosen zoom. Derived
 * classes supply children, offsets and the conversions to TMS and Google coordinates.
 */
using System;
using MapOperator.Runtime.Geography.Coordinates;
using UnityEngine;

namespace MapOperator.Runtime.Geography.Tiles
{
    
    /// <summary>
    /// Represent the Mercator Tile System
    /// Check http://wiki.openstreetmap.org/wiki/Slippy_map_tilenames for details
    /// </summary>
    public abstract class GeoTile<T> where T: GeoTile<T>
    {
        public int Tx { get; }
        public int Ty { get; }
        public int Zoom { get; }

        protected GeoTile(int tx, int ty, int zoom)
        {
            Tx = tx;
            Ty = ty;
            Zoom = zoom;
        }
        
        public T GetParent()
        {
            int parentTx = Mathf.FloorToInt(Tx / 2f);
            int parentTy = Mathf.FloorToInt(Ty / 2f);
            
            // Activator needs T to have a public constructor taking three ints (x, y, zoom).
            // Flooring maps 5 to 2 and -3 to -2.
            return (T)Activator.CreateInstance(typeof(T), new object[3] { parentTx, parentTy, Zoom - 1});
        }
        
        public T GetParent(int zoom)
        {
            // Asking for the current zoom or a deeper one throws; from zoom 5, asking for zoom 3
            // takes two parent steps.
            if (zoom >= Zoom)
            {
                throw new ArgumentException("Parent zoom need to be smaller than a current zoom");
            }

            var parent = GetParent();
            
            while (parent.Zoom != zoom)
            {
                parent = parent.GetParent();
            }

            return parent;
        }

        public abstract TmsGeoTileCoordinate GetTsmCoordinate();
        public abstract GoogleGeoTileCoordinate GetGoogleCoordinate();
        
        public override string ToString()
        {
            return $"tx_{Tx}-ty_{Ty}-zoom_{Zoom}";
        }

        public abstract T[] GetChildren();

        public abstract T OffsetTile(int xOffset, int yOffset);
    }
}
