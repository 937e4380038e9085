/*
 * Assembles one building mesh from its footprint polygon: a base cap, outward walls along the
 * outline, a roof chosen by RoofsFactory, and inward walls along each hole. The part tasks are
 * started together, awaited with Task.WhenAll and appended to a fresh draft in the order they are
 * yielded. The whole draft is then lifted to the building's minimum height and given UVs. The
 * draft lives in a field that each ConstructAsync call replaces.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Data.ConvertedData;
using MapOperator.Runtime.MeshConstructors.Buildings.Roofs;
using MapOperator.Runtime.MeshConstructors.Interfaces;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Mesh;
using UnityEngine;

namespace MapOperator.Runtime.MeshConstructors.Buildings {
    public class BuildingMeshConstructor : IMeshDraftConstructor {
        readonly BuildingData _buildingData;

        readonly Polygon _polygon;

        MeshDraft _meshDraft;

        public BuildingMeshConstructor(BuildingData buildingData) {
            _buildingData = buildingData;
            _polygon = buildingData.UnitySpacePosition.FoundationPolygon;
        }

        public async Task<MeshDraft> ConstructAsync(CancellationToken token) {
            _meshDraft = new MeshDraft();
            // Task.WhenAll returns results in the order the tasks were yielded, so parts land as
            // base, main wall, roof, then hole walls, whichever finishes first.
            var results = await Task.WhenAll(ConstructTasks(token));

            token.ThrowIfCancellationRequested();

            foreach (var result in results)
                _meshDraft.Add(result);

            // The lift comes after merging so every part moves together; with MinHeight 3 and
            // Height 10, the walls span y 3 to 13.
            MoveMeshToMinHeight();
            _meshDraft.CreateUvWithWorldPosition(3);
            return _meshDraft;
        }

        IEnumerable<Task<MeshDraft>> ConstructTasks(CancellationToken token) {
            //Base
            yield return CreateBase(token);

            //Main Wall
            yield return CreateMainWall(token);

            //Roof
            yield return CreateRoof(token);

            //Holes walls
            foreach (var task in GetCreateHolesWallsTask(token))
                yield return task;
        }

        /// <summary>
        /// There is no await inside, so this runs synchronously and hands back an already completed
        /// task.
        /// </summary>
        async Task<MeshDraft> CreateBase(CancellationToken token) {
            return _polygon.GetMeshDraft();
        }

        async Task<MeshDraft> CreateMainWall(CancellationToken token) {
            var wallConstructor = new WallConstructor(_polygon, _buildingData.Height, WallSide.Outside);
            return await wallConstructor.ConstructAsync(token);
        }

        IEnumerable<Task<MeshDraft>> GetCreateHolesWallsTask(CancellationToken token) {
            if (_polygon.HaveHoles)
                foreach (var hole in _polygon.Holes) {
                    // Inside reverses the facing relative to the hole's own outline, so these
                    // walls face the opposite way from the outer walls and are seen from within
                    // the hole.
                    var wallConstructor = new WallConstructor(hole, _buildingData.Height, WallSide.Inside);
                    yield return wallConstructor.ConstructAsync(token);
                }
        }

        async Task<MeshDraft> CreateRoof(CancellationToken token) {
            return await RoofsFactory.GetRoof(_buildingData).ConstructAsync(token);
        }

        void MoveMeshToMinHeight() {
            _meshDraft.Move(Vector3.up * _buildingData.MinHeight);
        }
    }
}
