using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Runtime.Generators.Interfaces;
using MapOperator.Runtime.Geography.PositionMappers;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.Navigation;
using MapOperator.Runtime.Providers;
using MapOperator.Runtime.Providers.IO;
using MapOperator.Runtime.ResultHandlers;
using MapOperator.Runtime.Utils.Attributes;
using MapOperator.Runtime.Utils.Extensions;
using MapOperator.Runtime.Utils.Geometry;
using MapOperator.Runtime.Utils.Metrics;
using Pathfinding;
using RBush;
using UnityEngine;

namespace MapOperator.Runtime.Generators.Navigation
{
    /// <summary>
    /// Builds the walkable navigation graph over the map once every generator flagged
    /// BeforeNavigation is done: a graph of the configured type (through an INavGraphCreator) is
    /// scanned, its nodes under buildings or water are made unwalkable and the others are tagged by
    /// the land under them as the navigation tags map it (tag = index of the navigation tag + 1,
    /// 0 = no tagged land). With the cache on, the graph is saved through the
    /// NavigationCacheResultHandler and read back instead of being built on the next generation.
    /// The graph is the result (GetResult&lt;NavGraph&gt;); it replaces a graph of its type left in
    /// AstarPath by an earlier generation.
    /// </summary>
    public class NavigationGenerator : Generator, IHasResult<NavGraph>
    {
        // At most this many nodes along the longer side of the map.
        private const int MaxNodesPerSide = 256;

        [GeneratorInject(false)] private readonly NavigationConfig _config;
        [GeneratorInject(false)] private readonly MapData _mapData;

        private readonly IPositionMapper _positionMapper;
        private readonly GenerationID _generationID;
        private readonly TileGrid _tileGrid;
        private readonly Rect _mapBound;
        private readonly float _nodeSize;

        private NavGraph _graph;

        public NavigationGenerator(IMapBoundProvider mapBoundProvider, IPositionMapper positionMapper,
            TileGrid tileGrid, GenerationID generationID)
        {
            _positionMapper = positionMapper;
            _tileGrid = tileGrid;
            _generationID = generationID;
            _mapBound = mapBoundProvider.GetBound();
            _nodeSize = Mathf.Max(positionMapper.MetricUnits.MeterToWorldUnits(new Meter(1f)),
                Mathf.Max(_mapBound.width, _mapBound.height) / MaxNodesPerSide);
        }

        /// <summary>
        /// True when the graph of this generation was read from the cache.
        /// </summary>
        public bool LoadedFromCache { get; private set; }

        /// <summary>
        /// Graphs are added to and scanned by AstarPath on the main thread.
        /// </summary>
        protected override bool RunOnMainThread => true;

        public NavGraph GetResult()
        {
            return _graph;
        }

        protected override async Task GenerateAsync(CancellationToken token)
        {
            AstarPath astarPath = AstarPathExtensions.GetActiveSafe();
            // A navigation graph left by an earlier generation is replaced.
            foreach (NavGraph oldGraph in astarPath.data.graphs)
            {
                if (oldGraph != null && oldGraph.GetType() == GetGraphType())
                {
                    astarPath.data.RemoveGraph(oldGraph);
                }
            }

            NavigationCacheResultHandler cacheHandler = _config.useCache && _config.cacheConfig != null
                ? new NavigationCacheResultHandler(_generationID, _tileGrid, new CacheParameters(_config.cacheConfig))
                : null;

            if (cacheHandler != null && await LoadFromCache(astarPath, cacheHandler, token))
            {
                LoadedFromCache = true;
                return;
            }

            _graph = CreateGraphCreator(astarPath).CreateNavGraph(token);
            foreach (Progress progress in astarPath.ScanAsync(_graph))
            {
                token.ThrowIfCancellationRequested();
                Progress = progress.progress * 0.8f;
                await Task.Yield();
            }

            MarkNodes(token);

            if (cacheHandler != null)
            {
                SaveToCache(astarPath, cacheHandler);
            }
        }

        private INavGraphCreator CreateGraphCreator(AstarPath astarPath)
        {
            switch (_config.graphType)
            {
                case NavigationConfig.GraphType.Grid:
                    return new GridNavGraphCreator(astarPath, _mapBound, _nodeSize, false);
                case NavigationConfig.GraphType.LayerGrid:
                    return new GridNavGraphCreator(astarPath, _mapBound, _nodeSize, true);
                case NavigationConfig.GraphType.NavMesh:
                    return new RecastNavGraphCreator(astarPath, _mapBound, _nodeSize, _config.recastMask);
                default:
                    throw new ArgumentOutOfRangeException(nameof(_config.graphType), _config.graphType, null);
            }
        }

        private Type GetGraphType()
        {
            switch (_config.graphType)
            {
                case NavigationConfig.GraphType.LayerGrid:
                    return typeof(LayerGridGraph);
                case NavigationConfig.GraphType.NavMesh:
                    return typeof(RecastGraph);
                default:
                    return typeof(GridGraph);
            }
        }

        /// <summary>
        /// Adds the cached graph to AstarPath. A missing or unreadable file, or a graph of another
        /// type than the configured one, gives false and nothing is added.
        /// </summary>
        private async Task<bool> LoadFromCache(AstarPath astarPath, NavigationCacheResultHandler cacheHandler,
            CancellationToken token)
        {
            IResult<byte[]> cached = await new FromCacheProvider<byte[]>(cacheHandler).GetResultAsync(token);
            if (cached.Response != ResponseStatus.Ok || cached.Data == null || cached.Data.Length == 0)
            {
                return false;
            }

            NavGraph loaded = null;
            // Under the data lock, as graphs are added, so a graph another generator adds meanwhile is not taken
            // for one of the cache's and removed.
            lock (astarPath.data)
            {
                var existing = new HashSet<NavGraph>(astarPath.data.graphs);
                try
                {
                    astarPath.data.DeserializeGraphsAdditive(cached.Data);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Navigation cache not readable, the graph is built again: " + e.Message);
                }

                foreach (NavGraph graph in astarPath.data.graphs)
                {
                    if (graph == null || existing.Contains(graph))
                    {
                        continue;
                    }

                    if (loaded == null && graph.GetType() == GetGraphType())
                    {
                        loaded = graph;
                    }
                    else
                    {
                        astarPath.data.RemoveGraph(graph);
                    }
                }
            }

            _graph = loaded;
            return loaded != null;
        }

        /// <summary>
        /// Saves this generator's graph only: AstarData serializes the graphs it holds, so it is
        /// shown just this one while it writes.
        /// </summary>
        private void SaveToCache(AstarPath astarPath, NavigationCacheResultHandler cacheHandler)
        {
            string cachePath = cacheHandler.CacheParameters.GetCachePath();
            if (string.IsNullOrEmpty(cachePath))
            {
                return;
            }

            byte[] bytes;
            // AstarData adds graphs under this lock, so no graph added meanwhile is lost.
            lock (astarPath.data)
            {
                NavGraph[] graphs = astarPath.data.graphs;
                astarPath.data.graphs = new[] { _graph };
                try
                {
                    bytes = astarPath.data.SerializeGraphs();
                }
                finally
                {
                    astarPath.data.graphs = graphs;
                }
            }

            Directory.CreateDirectory(cachePath);
            FileWriter.WriteFile(Path.Combine(cachePath, cacheHandler.GetFileName()), bytes);
        }

        private void MarkNodes(CancellationToken token)
        {
            var obstacles = new RTree<Polygon>();
            var taggedAreas = new RTree<Polygon>();
            var areaTags = new Dictionary<Polygon, uint>(ReferenceEqualityComparer.Instance);
            CollectAreas(obstacles, taggedAreas, areaTags);

            int count = _graph.CountNodes();
            int index = 0;
            _graph.GetNodes(node =>
            {
                if (++index % 4096 == 0)
                {
                    token.ThrowIfCancellationRequested();
                    Progress = 0.8f + 0.2f * index / count;
                }

                Vector2 point = ((Vector3)node.position).ToVector2XZ();
                Rect pointRect = new Rect(point, Vector2.zero);
                node.Walkable = _mapBound.Contains(point) && !ContainsPoint(obstacles.Search(pointRect), point);
                node.Tag = 0;
                foreach (Polygon area in taggedAreas.Search(pointRect))
                {
                    if (area.Contains(point, true))
                    {
                        node.Tag = areaTags[area];
                        break;
                    }
                }
            });
        }

        private static bool ContainsPoint(IReadOnlyList<Polygon> polygons, Vector2 point)
        {
            foreach (Polygon polygon in polygons)
            {
                if (polygon.Contains(point, true))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Buildings and water areas are obstacles; areas matching a navigation tag are tagged with
        /// the first navigation tag (in the config's order) they match.
        /// </summary>
        private void CollectAreas(RTree<Polygon> obstacles, RTree<Polygon> taggedAreas, Dictionary<Polygon, uint> areaTags)
        {
            DataTileSet dataTileSet = _mapData.GetDataTileSet();
            foreach (OsmBuilding building in dataTileSet.Buildings)
            {
                foreach (Polygon polygon in ToPolygons(building))
                {
                    obstacles.Insert(polygon);
                }
            }

            NavigationConfig.NavigationTagsConfig.NavigationTag[] navigationTags =
                _config.navigationTagsConfig?.TagLands ?? Array.Empty<NavigationConfig.NavigationTagsConfig.NavigationTag>();
            foreach (OsmArea area in dataTileSet.Areas)
            {
                bool isWater = false;
                foreach (OsmTag waterTag in OsmTag.WaterTags)
                {
                    isWater |= area.Tags.ContainsOsmTag(waterTag);
                }

                uint tag = 0;
                for (int i = 0; i < navigationTags.Length && tag == 0; i++)
                {
                    foreach (OsmTag osmTag in navigationTags[i].osmTags ?? Array.Empty<OsmTag>())
                    {
                        if (area.Tags.ContainsOsmTag(osmTag))
                        {
                            tag = (uint)i + 1;
                            break;
                        }
                    }
                }

                if (!isWater && tag == 0)
                {
                    continue;
                }

                foreach (Polygon polygon in ToPolygons(area))
                {
                    if (isWater)
                    {
                        obstacles.Insert(polygon);
                    }
                    else
                    {
                        taggedAreas.Insert(polygon);
                        areaTags.Add(polygon, tag);
                    }
                }
            }
        }

        private IEnumerable<Polygon> ToPolygons(OsmWay way)
        {
            if (way.Geometry == null)
            {
                yield break;
            }

            foreach (OsmPolygon osmPolygon in way.Geometry)
            {
                if (osmPolygon?.Polygon?.Points == null || osmPolygon.Polygon.Points.Length < 3)
                {
                    continue;
                }

                var holes = new List<Polygon>();
                foreach (OsmGeometry hole in osmPolygon.Holes ?? Array.Empty<OsmGeometry>())
                {
                    if (hole?.Points != null && hole.Points.Length >= 3)
                    {
                        holes.Add(new Polygon(hole.ConvertToUnitySpace(_positionMapper)));
                    }
                }

                yield return new Polygon(osmPolygon.Polygon.ConvertToUnitySpace(_positionMapper), holes.ToArray());
            }
        }
    }
}
