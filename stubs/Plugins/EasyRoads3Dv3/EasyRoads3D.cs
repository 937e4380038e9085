// Stand-in for the EasyRoads3D v3 road plugin: a road network of roads given by marker positions, each drawn as a flat ribbon mesh through its markers.
using System.Collections.Generic;
using UnityEngine;

namespace EasyRoads3Dv3
{
    /// <summary>
    /// The look of a road: its width in world units and its material.
    /// </summary>
    public class ERRoadType
    {
        public float roadWidth = 6f;
        public Material roadMaterial;
    }

    /// <summary>
    /// Holds the roads. Roads are plain data until BuildRoadNetwork makes their GameObjects, which
    /// must happen on the main thread.
    /// </summary>
    public class ERRoadNetwork
    {
        private readonly List<ERRoad> _roads = new List<ERRoad>();

        public GameObject roadNetwork { get; private set; }

        public ERRoad CreateRoad(string name, ERRoadType roadType, Vector3[] markers)
        {
            var road = new ERRoad(name, roadType, markers);
            _roads.Add(road);
            if (roadNetwork != null)
            {
                road.Build(roadNetwork.transform);
            }

            return road;
        }

        public ERRoad[] GetRoads()
        {
            return _roads.ToArray();
        }

        /// <summary>
        /// Makes the network's GameObject and one child with a road mesh per road.
        /// </summary>
        public GameObject BuildRoadNetwork()
        {
            if (roadNetwork == null)
            {
                roadNetwork = new GameObject("Road Network");
                foreach (ERRoad road in _roads)
                {
                    road.Build(roadNetwork.transform);
                }
            }

            return roadNetwork;
        }
    }

    /// <summary>
    /// A road through its markers (world positions). The mesh follows the markers when they are set
    /// with refresh, or on Refresh.
    /// </summary>
    public class ERRoad
    {
        private readonly ERRoadType _roadType;
        private Vector3[] _markers;

        internal ERRoad(string name, ERRoadType roadType, Vector3[] markers)
        {
            this.name = name;
            _roadType = roadType ?? new ERRoadType();
            _markers = (Vector3[])markers.Clone();
        }

        public string name { get; }

        public GameObject gameObject { get; private set; }

        public Vector3[] GetMarkerPositions()
        {
            return (Vector3[])_markers.Clone();
        }

        public void SetMarkerPositions(Vector3[] markers, bool refresh)
        {
            _markers = (Vector3[])markers.Clone();
            if (refresh)
            {
                Refresh();
            }
        }

        /// <summary>
        /// Rebuilds the mesh from the markers; does nothing before the road has its GameObject.
        /// </summary>
        public void Refresh()
        {
            if (gameObject != null)
            {
                gameObject.GetComponent<MeshFilter>().sharedMesh = BuildMesh();
            }
        }

        internal void Build(Transform parent)
        {
            gameObject = new GameObject(name, typeof(MeshFilter), typeof(MeshRenderer));
            gameObject.transform.SetParent(parent, false);
            gameObject.GetComponent<MeshRenderer>().sharedMaterial = _roadType.roadMaterial;
            Refresh();
        }

        /// <summary>
        /// Two vertices per marker, half the road width to each side of the direction in the XZ
        /// plane, joined by two triangles per stretch.
        /// </summary>
        private Mesh BuildMesh()
        {
            var vertices = new Vector3[_markers.Length * 2];
            var uv = new Vector2[vertices.Length];
            var triangles = new List<int>();
            float halfWidth = _roadType.roadWidth * 0.5f;
            float length = 0f;

            for (int i = 0; i < _markers.Length; i++)
            {
                Vector3 previous = _markers[Mathf.Max(i - 1, 0)];
                Vector3 next = _markers[Mathf.Min(i + 1, _markers.Length - 1)];
                Vector3 direction = new Vector3(next.x - previous.x, 0f, next.z - previous.z).normalized;
                Vector3 side = new Vector3(-direction.z, 0f, direction.x) * halfWidth;
                if (i > 0)
                {
                    length += Vector3.Distance(_markers[i - 1], _markers[i]);
                    int v = i * 2;
                    triangles.AddRange(new[] { v - 2, v, v - 1, v - 1, v, v + 1 });
                }

                vertices[i * 2] = _markers[i] + side;
                vertices[i * 2 + 1] = _markers[i] - side;
                uv[i * 2] = new Vector2(0f, length);
                uv[i * 2 + 1] = new Vector2(1f, length);
            }

            var mesh = new Mesh { name = name };
            mesh.vertices = vertices;
            mesh.uv = uv;
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }
    }
}
