// Stand-in for UnityEngine.Renderer, MeshRenderer, LineRenderer, Collider, MeshCollider and BoxCollider: data holders with real world bounds.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] _materials = Array.Empty<Material>();
        [NonSerialized] private bool _ownsFirst;

        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;

        /// <summary>World AABB of the local bounds through the transform chain.</summary>
        public Bounds bounds => WorldBounds();

        internal virtual Bounds WorldBounds()
        {
            var filter = GetComponent<MeshFilter>();
            return filter != null && filter.sharedMesh != null
                ? Mesh.TransformBounds(filter.sharedMesh.bounds, transform.localToWorldMatrix)
                : new Bounds(transform.position, Vector3.zero);
        }

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                _materials = _materials.Length > 0 ? (Material[])_materials.Clone() : new Material[1];
                _materials[0] = value;
                _ownsFirst = false;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set
            {
                _materials = value == null ? Array.Empty<Material>() : (Material[])value.Clone();
                _ownsFirst = false;
            }
        }

        /// <summary>
        /// The first read gives this renderer its own copy of the shared material; with no material it
        /// makes a default one, so a colour can be set on a fresh renderer.
        /// </summary>
        public Material material
        {
            get
            {
                if (_ownsFirst && sharedMaterial != null) return _materials[0];
                var source = sharedMaterial;
                sharedMaterial = source != null ? new Material(source) { name = source.name + " (Instance)" } : new Material(Shader.Find("Standard"));
                _ownsFirst = true;
                return _materials[0];
            }
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                // Only the first slot gets its own material copy here; Unity's materials getter
                // gives this renderer a copy of every material it holds.
                _ = material;
                return sharedMaterials;
            }
            set => sharedMaterials = value;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = Array.Empty<Vector3>();

        public bool useWorldSpace { get; set; } = true;
        public bool loop { get; set; }

        public int positionCount
        {
            get => _positions.Length;
            set
            {
                var p = new Vector3[Math.Max(0, value)];
                Array.Copy(_positions, p, Math.Min(p.Length, _positions.Length));
                _positions = p;
            }
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];

        /// <summary>Writes up to positionCount entries; the count itself is not changed.</summary>
        public void SetPositions(Vector3[] positions) => Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));

        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, _positions.Length);
            Array.Copy(_positions, positions, n);
            return n;
        }

        internal override Bounds WorldBounds()
        {
            if (_positions.Length == 0) return new Bounds(transform.position, Vector3.zero);
            Vector3 min = _positions[0], max = _positions[0];
            foreach (var p in _positions)
            {
                min = Vector3.Min(min, p);
                max = Vector3.Max(max, p);
            }
            // These bounds enclose the points only, with no allowance for the line's width, which
            // Unity's LineRenderer bounds include.
            var b = new Bounds((min + max) * 0.5f, max - min);
            return useWorldSpace ? b : Mesh.TransformBounds(b, transform.localToWorldMatrix);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>
        /// The enabled flag is not consulted in this stub, so a disabled collider still reports its
        /// transformed bounds; Unity gives an empty bounding box for a disabled collider or an
        /// inactive GameObject.
        /// </summary>
        public Bounds bounds => Mesh.TransformBounds(LocalBounds(), transform.localToWorldMatrix);

        internal virtual Bounds LocalBounds() => default;
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        internal override Bounds LocalBounds() => sharedMesh != null ? sharedMesh.bounds : default;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Bounds LocalBounds() => new Bounds(center, size);
    }
}
