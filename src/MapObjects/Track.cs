/*
 * Builds a track from a list of points, a width and a height. GetMeshDraft constructs the mesh
 * draft asynchronously and caches it, and CreateObject turns that draft into a GameObject with a
 * MeshRenderer. GetMeshDraft must complete before CreateObject, which reads the cached draft
 * directly. DestroyObject removes the GameObject.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.MeshConstructors.Tracks;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    public class Track : MapObject
    {
        private MeshDraft _meshDraft;
        private long _osmId;
        protected Material _material;
        protected List<Vector2> _trackPoints;
        protected float _trackWidth;
        protected float _yPosition;

        public Track(Material material, List<Vector2> points, float width, float yPosition, long osmId)
        {
            _material = material;
            _trackPoints = points;
            _trackWidth = width;
            _yPosition = yPosition;
            _osmId = osmId;
        }

        protected override Task CreateObject(CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The new object sits at the origin, so the mesh vertices carry their own positions,
            // including yPosition.
            var gameObject = new GameObject($"track_{_osmId}") { isStatic = false };
            var filter = gameObject.AddComponent<MeshFilter>();
            var render = gameObject.AddComponent<MeshRenderer>();
            render.material = _material;
            // _meshDraft stays null until GetMeshDraft has finished, and calling ToMesh on it
            // before then throws.
            filter.mesh = _meshDraft.ToMesh();
            GameObject = gameObject;

            return Task.CompletedTask;
        }

        public async Task<MeshDraft> GetMeshDraft(CancellationToken token)
        {
            // The token is checked before the cache, so a cancelled token throws even when a draft
            // already exists.
            token.ThrowIfCancellationRequested();

            // Later calls reuse the first built draft; the points, width and height are not read
            // again.
            if (_meshDraft != null)
            {
                return _meshDraft;
            }

            TrackConstructor trackConstructor =
                new TrackConstructor(_trackPoints, _trackWidth, _yPosition);

            // The cache is filled only when the await returns; if it throws, _meshDraft stays
            // null.
            _meshDraft = await trackConstructor.ConstructAsync(token);
            return _meshDraft;
        }

        protected override void DestroyObject()
        {
            if (GameObject == null)
            {
                return;
            }

            Object.Destroy(GameObject);
        }
    }
}
