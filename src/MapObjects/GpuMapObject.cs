using System.Collections.Generic;
using MapOperator.Runtime.Graphics;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    /// <summary>
    /// A map object that can be drawn by GPU instancing instead of as a GameObject: a
    /// MeshesDrawer draws its mesh with its position, rotation and scale. Created through
    /// WorldObjects, it makes a GameObject like any other map object.
    /// </summary>
    public abstract class GpuMapObject : MapObject
    {
        protected GpuMapObject(Vector3 position, Quaternion rotation, Vector3 scale, Material material)
        {
            Position = position;
            Rotation = rotation;
            Scale = scale;
            Material = material;
        }

        public Vector3 Position { get; protected set; }

        public Quaternion Rotation { get; protected set; }

        public Vector3 Scale { get; protected set; }

        public Material Material { get; protected set; }

        /// <summary>
        /// The drawer that holds this object's instance, set when the drawers are made.
        /// </summary>
        public MeshesDrawer MeshesDrawer { get; set; }

        public abstract Mesh GetMesh();

        /// <summary>
        /// Moves the object, its GameObject if created, and its instance in the drawer.
        /// </summary>
        public override void Translate(Vector3 offset)
        {
            Vector3 oldPosition = Position;
            Position += offset;
            base.Translate(offset);

            if (MeshesDrawer == null)
            {
                return;
            }

            try
            {
                MeshesDrawer.Remove(oldPosition, Rotation, Scale);
            }
            catch (KeyNotFoundException)
            {
                // Its matrix was a duplicate of another instance, so it was never indexed.
            }

            MeshesDrawer.Add(Position, Rotation, Scale, MaterialPropertyBlockWrapper);
        }
    }
}
