/*
 * Immutable tile index in TMS numbering that can walk the quadtree. GetParent halves the indices
 * one zoom up, GetChildren doubles them one zoom down, and GetRoot repeats GetParent until a
 * target zoom is reached. Equality and hashing cover x, y and zoom.
 */
using System;
using UnityEngine;

namespace MapOperator.Runtime.Geography.Coordinates
{
    public readonly struct TmsGeoTileCoordinate : IEquatable<TmsGeoTileCoordinate>
    {
        public int Tx { get; }
        public int Ty { get; }
        public int Zoom { get; }

        public TmsGeoTileCoordinate(int tx, int ty, int zoom)
        {
            Tx = tx;
            Ty = ty;
            Zoom = zoom;
        }

        /// <summary>
        /// Floors the halved index, so (5,7,10) gives (2,3,9), and a negative index such as -1
        /// stays -1 instead of rounding toward zero.
        /// </summary>
        public TmsGeoTileCoordinate GetParent()
        {
            return new TmsGeoTileCoordinate(
                Mathf.FloorToInt(Tx / 2f),
                Mathf.FloorToInt(Ty / 2f),
                Zoom - 1);
        }
        
        /// <summary>
        /// Returns the four tiles covering this one at the next zoom, in the order (2x,2y),
        /// (2x,2y+1), (2x+1,2y), (2x+1,2y+1); for (3,5,z) that is (6,10), (6,11), (7,10), (7,11).
        /// </summary>
        public TmsGeoTileCoordinate[] GetChildren()
        {
            var zoom = Zoom + 1;
            
            var children = new TmsGeoTileCoordinate[4];

            var childTx = Tx * 2;
            var childTy = Ty * 2;
            
            children[0] = new TmsGeoTileCoordinate(childTx, childTy, zoom);
            children[1] = new TmsGeoTileCoordinate(childTx, childTy + 1, zoom);
            children[2] = new TmsGeoTileCoordinate(childTx + 1, childTy, zoom);
            children[3] = new TmsGeoTileCoordinate(childTx + 1, childTy + 1, zoom);

            return children;
        }

        /// <summary>
        /// Steps up while the zoom is above rootZoom, so the result is at rootZoom; from zoom 5
        /// with rootZoom 3 it returns zoom 3.
        /// </summary>
        public TmsGeoTileCoordinate GetRoot(int rootZoom)
        {
            // If rootZoom is not below the current zoom the loop never runs, and this tile is
            // returned unchanged.
            var previous = this;
            while (previous.Zoom > rootZoom)
            {
                previous = previous.GetParent();
            }

            return previous;
        }
        
        public bool Equals(TmsGeoTileCoordinate other)
        {
            return Tx == other.Tx && Ty == other.Ty && Zoom == other.Zoom;
        }

        public override bool Equals(object obj)
        {
            return obj is TmsGeoTileCoordinate other && Equals(other);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Tx, Ty, Zoom);
        }

        public override string ToString()
        {
            return $"Tx_{Tx}-Ty_{Ty}-Zoom_{Zoom}";
        }
    }
}
