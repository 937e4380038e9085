/*
 * Turns a barrier polyline into fill pieces, one stretched along each segment, with optional end
 * caps at every joint. The pieces are rendered in one of three modes: separate child GameObjects,
 * one combined mesh built from CombineInstances, or GPU instancing through two property blocks
 * drawn by MeshesDrawer components. CreateObject computes the piece scales, creates the root,
 * places the pieces and calls Refresh. Segments are built once and cached. UpdateFill and GetFill
 * reach a fill through its slot in _segmentToFill, and in combine or GPU mode their changes appear
 * only after Refresh.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.Drafts;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Graphics;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Metrics;
using UnityEngine;

namespace MapOperator.Runtime.MapObjects
{
    public class Barrier: MapObject
    {
        /// <summary>
        /// Filled only in combine mode, with fills and end caps interleaved in creation order;
        /// Refresh rebuilds the mesh from the whole list.
        /// </summary>
        public readonly List<CombineInstance> CombineInstances = new List<CombineInstance>();
        /// <summary>
        /// Cache for GetBarrierSegments; once it is non-empty it is never rebuilt.
        /// </summary>
        private readonly List<Segment2> _segments = new List<Segment2>();
        /// <summary>
        /// Segment to index of its fill, in the instance block (GPU), in CombineInstances (combine)
        /// or among the children (separate objects). Equal segments share one entry and get only
        /// one fill.
        /// </summary>
        private readonly Dictionary<Segment2, int> _segmentToFill = new Dictionary<Segment2, int>();

        private Mesh _endCapMesh;
        private Mesh _fillMesh;
        private Material _material;
        
        private readonly IPositionMapper _positionMapper;
        private readonly bool _useGpu;
        private readonly bool _combineMeshes;
        private readonly BarrierData _data;
        private readonly BarrierDraft _draft;
        
        private bool _hasEndCap;
        private MeshesDrawer _endCapDrawer;
        private MeshesDrawer _fillDrawer;
        /// <summary>
        /// Created only in GPU mode, and the end block only when the draft has an end cap;
        /// otherwise both stay null.
        /// </summary>
        public DrawMeshInstancedPropertyBlock EndMeshInstancedPropertyBlock;
        public DrawMeshInstancedPropertyBlock FillMeshInstancedPropertyBlock;
        
        /// <summary>
        /// Local scales that give the fill and end-cap meshes the draft size in meters; for each
        /// fill, the length axis is later overwritten per segment.
        /// </summary>
        private Vector3 _fillMeshLocalScale;
        private Vector3 _endCapMeshLocalScale;
        private Bounds _fillMeshBounds;
        /// <summary>
        /// Counts the children instantiated in separate-object mode, end caps included, so it is
        /// also the child index of the next piece; in the other modes it stays zero.
        /// </summary>
        private int _lastIndex;

        /// <summary>
        /// Only stores its inputs; nothing is built until CreateObject. When useGpu is true,
        /// combineMeshes has no effect.
        /// </summary>
        public Barrier(BarrierData data, BarrierDraft draft, IPositionMapper positionMapper, bool useGpu, bool combineMeshes)
        {
            _data = data;
            _draft = draft;
            _positionMapper = positionMapper;
            _useGpu = useGpu;
            _combineMeshes = combineMeshes;
        }
        
        public bool UsesGpu => _useGpu;

        protected override System.Threading.Tasks.Task CreateObject(System.Threading.CancellationToken cancellationToken)
        {
            _hasEndCap = _draft.EndCap != null;
            if (_hasEndCap)
            {
                _endCapMesh = _draft.EndCap.GetComponent<MeshFilter>().sharedMesh;
                var bounds = _endCapMesh.bounds;
                // End caps take the draft size times SizeDelta; a positive data height replaces Y
                // with that height converted to meters, again times SizeDelta.y.
                Meter3 size = _draft.Size * _draft.SizeDelta;
                if (_data.Height > 0f)
                {
                    size.y = _positionMapper.MetricUnits.WorldUnitsToMeter(_data.Height) * _draft.SizeDelta.y;
                }

                _endCapMeshLocalScale = _positionMapper.MetricUnits.GetLocalScaleFromMeters(size, bounds);
            }

            _fillMesh = _draft.Fill.GetComponent<MeshFilter>().sharedMesh;
            _material = _draft.Fill.GetComponent<MeshRenderer>().sharedMaterial;
            _fillMeshBounds = _fillMesh.bounds;

            // Fills use the plain draft size, with Y replaced by a positive data height, so fill
            // and cap heights differ by the factor SizeDelta.y.
            var fillSize = _draft.Size * Meter3.one;

            if (_data.Height > 0f)
            {
                fillSize.y = _positionMapper.MetricUnits.WorldUnitsToMeter(_data.Height);
            }

            _fillMeshLocalScale = _positionMapper.MetricUnits.GetLocalScaleFromMeters(fillSize, _fillMeshBounds);

            GameObject = new GameObject(string.Format("Barrier_{0}", _data.OsmId));
            GameObject.transform.SetParent(GameObjectParent);
            // The root gets its own MeshFilter and MeshRenderer whenever GPU is off, but only
            // combine mode fills that filter, through CombineMeshes.
            if (!_useGpu)
            {
                GameObject.AddComponent<MeshFilter>();
                GameObject.AddComponent<MeshRenderer>().material = _material;
            }
            else
            {
                InitializeMeshesDrawers();
            }

            // One cap goes at the start of the first segment, then each segment adds its fill and
            // a cap at its end, so n segments get n+1 caps. The indices recorded in
            // GetFillTransform depend on this interleaving. Calling GetBarrierSegments(false) here
            // fixes the cache as open unless segments were already requested.
            if (_hasEndCap)
            {
                var segment = GetBarrierSegments(false)[0];
                Instantiate(false, GetEndCapTransform(segment.a, GetRotation(segment.Direction)));
            }

            foreach (var segment in GetBarrierSegments(false))
            {
                var fillTransform = GetFillTransform(segment);
                // A null transform means the segment equals one already filled, so no second fill
                // is added; its end cap still is.
                if(fillTransform != null)
                    Instantiate(true, fillTransform);
                if(_hasEndCap)
                    Instantiate(false, GetEndCapTransform(segment.b, GetRotation(segment.Direction)));
            }

            // Pushes the collected pieces to the combined mesh or to the drawers; separate objects
            // need nothing more.
            Refresh();
            return System.Threading.Tasks.Task.CompletedTask;
        }
        
        /// <summary>
        /// An unknown segment is ignored. In GPU and combine mode changes become visible only after
        /// Refresh.
        /// </summary>
        public void UpdateFill(Segment2 segment, Vector3 position, Quaternion rotation, Vector3 localScale)
        {
            if (!_segmentToFill.ContainsKey(segment))
            {
                return;
            }
            var index = _segmentToFill[segment];
            if (_useGpu)
            {
                FillMeshInstancedPropertyBlock.Update(index, position, rotation, localScale, MaterialPropertyBlockWrapper);
                return;
            }
            if (!_combineMeshes)
            {
                // Separate mode writes the child directly, so the change shows at once; the values
                // are taken as local to the barrier root.
                var fill = GameObject.transform.GetChild(index);
                fill.localPosition = position;
                fill.localRotation = rotation;
                fill.localScale = localScale;
                return;
            }

            // Combine mode replaces the stored entry with a fresh TRS matrix built on the fill
            // mesh.
            CombineInstances[index] = new CombineInstance
            {
                mesh = _fillMesh,
                transform = Matrix4x4.TRS(position, rotation, localScale)
            };
        }

        public System.Tuple<Vector3, Quaternion, Vector3> GetFill(Segment2 segment)
        {
            // Returns null for a segment with no fill. Otherwise the values come from whichever
            // store the current mode uses, so they match what UpdateFill last wrote.
            if (!_segmentToFill.ContainsKey(segment))
            {
                return null;
            }

            var index = _segmentToFill[segment];
            if (_useGpu)
            {
                var position = FillMeshInstancedPropertyBlock.GetPosition(index);
                var rotation = FillMeshInstancedPropertyBlock.GetRotation(index);
                var scale = FillMeshInstancedPropertyBlock.GetScale(index);

                return new System.Tuple<Vector3, Quaternion, Vector3>(position, rotation, scale);
            }
            if (!_combineMeshes)
            {
                var fill = GameObject.transform.GetChild(index);
                return new System.Tuple<Vector3, Quaternion, Vector3>(fill.localPosition, fill.localRotation, fill.localScale);
            }

            // The GetTransform extension splits the matrix back into position, rotation and scale.
            return CombineInstances[index].transform.GetTransform();
        }

        public void Refresh()
        {
            // Separate children are live already, so there is nothing to rebuild.
            if (!_useGpu && !_combineMeshes)
            {
                return;
            }
            if (!_useGpu)
            {
                // The list is copied to an array and the mesh is rebuilt in full on every call, so
                // the cost grows with all pieces, not with the number changed.
                CombineMeshes(CombineInstances.ToArray());
                return;
            }

            RefreshGpuObjects();
        }

        private void CombineMeshes(CombineInstance[] combineInstances)
        {
            var filter = GameObject.GetComponent<MeshFilter>();
            // The previous combined mesh belongs to this barrier alone, so it is freed first.
            if (filter.sharedMesh != null) Object.Destroy(filter.sharedMesh);
            filter.mesh = new Mesh();
            filter.mesh.CombineMeshes(combineInstances);
        }

        private void RefreshGpuObjects()
        {
            if (_hasEndCap)
            {
                // The end block is drawn only when caps exist, since its drawer and block are
                // created only then.
                _endCapDrawer.DrawMeshInstanced(EndMeshInstancedPropertyBlock);
            }

            _fillDrawer.DrawMeshInstanced(FillMeshInstancedPropertyBlock);
        }

        private void InitializeMeshesDrawers()
        {
            // Two MeshesDrawer components go on the same root, one per block, and each block is
            // built from its draft prefab.
            _fillDrawer = GameObject.AddComponent<MeshesDrawer>();
            FillMeshInstancedPropertyBlock = DrawMeshInstancedPropertyBlock.Create(_draft.Fill);
            if (_hasEndCap)
            {
                _endCapDrawer = GameObject.AddComponent<MeshesDrawer>();
                EndMeshInstancedPropertyBlock = DrawMeshInstancedPropertyBlock.Create(_draft.EndCap);
            }
        }

        private void Instantiate(bool fill, System.Tuple<Vector3, Quaternion, Vector3> transform)
        {
            var (position, rotation, scale) = transform;

            // Separate mode instantiates the draft prefab under the root and names it by
            // _lastIndex, which it then advances.
            if (!_useGpu && !_combineMeshes)
            {
                var gameObject = Object.Instantiate(fill ? _draft.Fill : _draft.EndCap, position, rotation, GameObject.transform);
                gameObject.name = string.Format("Segment_{0}", _lastIndex++);
                gameObject.transform.localScale = scale;
                return;
            }
            
            if (!_useGpu)
            {
                // Combine mode appends the mesh and its TRS matrix; the list index becomes the
                // piece's slot.
                CombineInstances.Add(new CombineInstance
                {
                    mesh = fill ? _fillMesh : _endCapMesh,
                    transform = Matrix4x4.TRS(position, rotation, scale)
                });
                return;
            }

            // GPU mode keeps fills and caps in separate blocks, which is why fill indices count
            // only fills.
            if (fill)
            {
                FillMeshInstancedPropertyBlock.Add(position, rotation, scale, MaterialPropertyBlockWrapper);
            }
            else
            {
                EndMeshInstancedPropertyBlock.Add(position, rotation, scale, MaterialPropertyBlockWrapper);
            }
        }

        [CanBeNull]
        private System.Tuple<Vector3, Quaternion, Vector3> GetFillTransform(Segment2 segment)
        {
            // Returning null here is what makes equal segments share one fill.
            if (_segmentToFill.ContainsKey(segment))
            {
                return null;
            }
            // The fill is centred on the segment's midpoint.
            var (position, rotation, scale) = GetBarrierTransform(segment.Center, GetRotation(segment.Direction), true);
            // The index is recorded before the fill is appended, so it equals the position that
            // fill will take; with separate objects, its child index, which _lastIndex counts.
            _segmentToFill.Add(segment, _useGpu ? FillMeshInstancedPropertyBlock.Length : _combineMeshes ? CombineInstances.Count : _lastIndex);
            // Sets the scale to make the wall fit desired length.

            if (_draft.useX)
            {
                // The scale on the length axis is the segment length over the mesh's bounds size
                // on that axis. For example, bounds 2 and length 5 give 2.5, so the mesh spans
                // exactly the segment; the other two components keep their values from
                // _fillMeshLocalScale.
                var scaleMult = 1 / _fillMeshBounds.size.x;
                scale = scale.SetX(scaleMult * segment.Length);
            }
            else
            {
                var scaleMult = 1 / _fillMeshBounds.size.z;
                scale = scale.SetZ(scaleMult * segment.Length);
            }
            return new System.Tuple<Vector3, Quaternion, Vector3>(position, rotation, scale);
        }

        /// <summary>
        /// When the length runs along X, the direction is turned 90° counter-clockwise before the
        /// rotation is built; caps use the same rotation as fills.
        /// </summary>
        private Quaternion GetRotation(Vector2 direction) => _draft.useX ? direction.RotateCcw90().GetRotation() : direction.GetRotation();

        private System.Tuple<Vector3, Quaternion, Vector3> GetEndCapTransform(Vector2 position, Quaternion rotation)
        {
            // Returns null without an end cap; CreateObject only calls it when one exists.
            if (_draft.EndCap != null)
            {
                return GetBarrierTransform(position, rotation, false);
            }
            return null;
        }

        private System.Tuple<Vector3, Quaternion, Vector3> GetBarrierTransform(Vector2 position, Quaternion rotation, bool fill)
        {
            // The 2D point becomes X and Z, and Y is half the piece's local Y scale, so scale 3
            // gives Y 1.5. The returned scale is the precomputed local scale, not a size in
            // meters.
            var position3 = position.ToVector3XZ();
            var meshSize = fill ? _fillMeshLocalScale : _endCapMeshLocalScale;
            var upPosition = position3.SetY(meshSize.y * 0.5f);
            return new System.Tuple<Vector3, Quaternion, Vector3>(upPosition, rotation, meshSize);
        }

        protected override void DestroyObject()
        {
            // A combined mesh is not freed with its GameObject.
            if (_combineMeshes && !_useGpu && GameObject != null) Object.Destroy(GameObject.GetComponent<MeshFilter>().sharedMesh);
            Object.Destroy(GameObject);
        }

        public List<Segment2> GetBarrierSegments(bool forceClosed)
        {
            // Because of the cache, forceClosed counts only on the first call; later calls return
            // the same list whatever is passed, and callers receive the internal list itself.
            if(_segments.Count > 0)
                return _segments;
            
            CreateSegments(forceClosed);
            
            return _segments;
        }
        
        private void CreateSegments(bool forceClosed)
        {
            List<Vector2> nodes = _data.UnitySpacePosition.FoundationPolygon.Nodes;

            // A closed walk runs one step further, and GetLooped wraps index Count to node 0,
            // adding the closing edge. Four nodes give three edges when open and four when closed,
            // before splitting.
            var addVertex = forceClosed ? 1 : 0;
            // Each edge is split using the draft's minimum length converted to world units, and
            // all parts are appended in order.
            var minLength = _positionMapper.MetricUnits.MeterToWorldUnits(_draft.MinLength);
            for (var i = 1; i < nodes.Count + addVertex; i++)
            {
                var node1 = nodes[i - 1];
                var node2 = nodes.GetLooped(i);

                var segment = new Segment2(node1, node2);
                _segments.AddRange(segment.DivideIntoSmallerSegments(minLength));
            }
        }
    }
}
