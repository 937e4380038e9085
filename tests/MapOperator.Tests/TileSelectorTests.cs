// Tests of the tile selector view (Tiler under a canvas, picture tiles from the stand-in) and of the city finder against the stand-in city search.
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using MapOperator.Runtime.Configs;
using MapOperator.Runtime.Configs.Parameters;
using MapOperator.Runtime.Configs.Tiles;
using MapOperator.Runtime.Data;
using MapOperator.Runtime.Data.Dto;
using MapOperator.Example;
using MapOperator.Runtime.Geography.Tiles;
using MapOperator.Runtime.MapObjects;
using MapOperator.Samples;
using MapOperator.Runtime.Geography;
using MapOperator.Runtime.Geography.Coordinates;
using MapOperator.Runtime.Geography.Units;
using MapOperator.Runtime.Providers.Downloaders;
using MapOperator.Runtime.TileSelector;
using MapOperator.Runtime.Utils.Async;
using MapOperator.Runtime.Utils.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using CityFinder = MapOperator.Runtime.TileSelector.CityFinder.CityFinder;
using MapConfig = MapOperator.Runtime.TileSelector.MapConfig;

namespace MapOperator.Tests
{
    public class TileSelectorTests
    {
        /// <summary>A bound on the frames a step may take, so a fault fails the test instead of hanging it.</summary>
        private const int MaxFrames = 100000;

        [Fact]
        public void TilerShowsDownloadedPictureTilesZoomsWithTheWheelAndCullsOnDrag()
        {
            using StandInServers servers = StandInServers.Start();
            PlayerLoop.Install();
            try
            {
                SettingsAssets assets = StandInServers.Settings();
                MapConfig map = assets.Get<MapConfig>();
                servers.PointAtThis(map.serversConfig);
                string cache = StandInServers.NewFolder();
                map.tilerGraphicsConfig.CacheConfig = new CacheConfig(new DirectoryPath(DirectoryType.System, cache), "", "png");
                TilerConfig config = assets.Get<TilerConfig>();
                GameObject view = TileSelectorScene.Build(map, config).gameObject;
                Tiler.Zoom = config.startZoom;
                Tiler.Instance.Create(new GoogleGeoTileCoordinate(34876, 21960, 16));

                // The 1920x1080 view at zoom 14 holds 5x5 tiles of 512 px, each showing the stand-in's 256 px picture.
                Assert.True(PlayerLoop.RunUntil(() => Loaded(view, 14, 25), MaxFrames));
                Assert.All(Tiles(view, 14), t => Assert.Equal(256, t.GetComponent<RawImage>().texture.width));
                Assert.Equal(25, System.IO.Directory.GetFiles(cache, "*.png", System.IO.SearchOption.AllDirectories).Length);

                // A click at the screen centre picks the tile the view was created at, and on a lower layer the tile holding it.
                Input.SetMousePosition(new Vector3(960, 540));
                Assert.Equal(new Vector2Int(34876, 21960), Tiler.Instance.GetCurrentTileCoordinatesUnderMouse(16));
                Assert.Equal(new Vector2Int(4359, 2745), Tiler.Instance.GetCurrentTileCoordinatesUnderMouse(13));

                // The wheel zooms to 15 and that layer's tiles load.
                Input.AddMouseScroll(new Vector2(0, 1));
                Assert.True(PlayerLoop.RunUntil(() => Tiler.Zoom == 15 && Loaded(view, 15, 25), MaxFrames));
                // The layers end at zoom 15's scales: its own at 1, zoom 14's at 2.
                TileLayers layers = view.GetComponent<TileLayers>();
                Assert.Equal((1f, 2f), (layers.GetLayer(15).localScale.x, layers.GetLayer(14).localScale.x));

                // Dragging one tile to the left spawns the next column on the right and culls the leftmost one.
                GoogleGeoTileCoordinate[] before = Tiles(view, 15).Select(t => t.Coords).ToArray();
                Input.SetMouseButton(0, true);
                PlayerLoop.RunFrame();
                Input.SetMousePosition(new Vector3(960 - 512, 540));
                PlayerLoop.RunFrame();
                Input.SetMouseButton(0, false);
                PlayerLoop.RunFrame();
                Assert.True(PlayerLoop.RunUntil(() => Loaded(view, 15, 25), MaxFrames));
                Assert.Equal(
                    before.Select(c => new GoogleGeoTileCoordinate(c.Tx + 1, c.Ty, 15)).OrderBy(c => c.ToString()),
                    Tiles(view, 15).Select(t => t.Coords).OrderBy(c => c.ToString()));

                // Zooming back out to 14 fades the zoom-15 layer out.
                Input.AddMouseScroll(new Vector2(0, -1));
                Assert.True(PlayerLoop.RunUntil(() => Tiler.Zoom == 14 && view.GetComponent<TileLayers>().GetLayerGroup(15).alpha == 0, MaxFrames));
            }
            finally
            {
                PlayerLoop.Reset();
            }
        }

        [Fact]
        public void APointInsideATileMapsBackToThatTileOnAGridWhoseFirstTileIsOffset()
        {
            var grid = new Runtime.TileSelector.Grid.TileGrid(512, 512, new Vector2(256, -256), 100, 200, 15);
            Vector2 corner = grid.GetTileWorldPosition(101, 201);
            Assert.Equal(new Vector2Int(101, 201), grid.GetTileCoordinates(corner.x + 10, corner.y - 10));
        }

        [Fact]
        public void AClickAtTheScreensCentreOverTheCityGeneratesTheGridAroundTheTileUnderTheMouse()
        {
            using StandInServers servers = StandInServers.Start();
            // The scene holds this start alone: the starts other tests left would take the click too.
            PlayerLoop.Reset();
            PlayerLoop.Install();
            try
            {
                SettingsAssets assets = StandInServers.Settings();
                SampleMap sampleMap = servers.StartSampleMap(assets);
                StandInServers.RunInPlayerLoop(() => Program.PickTile(sampleMap, assets, "Saalbrück", "en"));

                // The town's centre lies under the screen's centre in zoom-16 tile (34876, 21961): the padded 3x3 grid starts south-west of it.
                TileGrid grid = sampleMap.Generator.GetInstance<MapData>().TileGrid;
                Assert.Equal(new GoogleTile(34875, 21962, 16).ToString(), grid.StartingTile.ToString());
                Assert.Equal((3, 3), (grid.Width, grid.Height));
                Assert.True(sampleMap.Generator.GetInstance<MapObjectsHolder>().GetParent<Runtime.MapObjects.Building>().childCount > 0);
            }
            finally
            {
                PlayerLoop.Reset();
            }
        }

        [Fact]
        public void CityFinderFindsTheTownByNameAndByPosition()
        {
            using StandInServers servers = StandInServers.Start();
            CityFinder finder = NewFinder(servers);

            CitySuggestion town = Assert.Single(StandInServers.RunInPlayerLoop(() =>
                finder.FindCityAsync("Saalbrück", "de", new UnityCancellationTokenSource())));
            Assert.Equal("Saalbrück", town.text);

            // Its centre [lon, lat] lies in the middle of the town's zoom-17 tiles (x 69752..69755, y 43920..43923).
            GoogleGeoTileCoordinate tile = MercatorGrid.ConvertToGoogleTileCoordinate(MercatorGrid.IdentityGrid.LatLonToTile(
                new GeoCoordinate(new Longitude(town.center[0]), new Latitude(town.center[1])), 17));
            Assert.InRange(tile.Tx, 69753, 69754);
            Assert.InRange(tile.Ty, 43921, 43922);

            LatLonCitySuggestion[] near = StandInServers.RunInPlayerLoop(() =>
                finder.FindCityAsync(new Latitude(town.center[1]), new Longitude(town.center[0]), CancellationToken.None));
            Assert.Equal("Saalbrück", near.First().name);
        }

        [Fact]
        public void AnUnknownCityNameOrAFailedReverseLookupTakesTheFindersFailurePath()
        {
            using StandInServers servers = StandInServers.Start();
            CityFinder finder = NewFinder(servers);
            bool failed = false;
            finder.OnFindingFailed += result => failed = result.Response != ResponseStatus.Ok;

            Assert.Empty(StandInServers.RunInPlayerLoop(() => finder.FindCityAsync("Atlantis", "en", new UnityCancellationTokenSource())));
            Assert.True(failed);

            // A reverse lookup the server rejects (a latitude past the pole) finds no city either.
            Assert.Empty(StandInServers.RunInPlayerLoop(() => finder.FindCityAsync(new Latitude(91), new Longitude(0), CancellationToken.None)));
        }

        [Fact]
        public void ALineBetweenTwoElementsOnAScaledCanvasSpansThemInTheCanvasUnits()
        {
            PlayerLoop.Install();
            try
            {
                var canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
                canvas.transform.localScale = new Vector3(2, 2, 2);
                GameObject End(float x)
                {
                    var end = new GameObject("End", typeof(RectTransform));
                    end.transform.SetParent(canvas.transform, false);
                    end.transform.localPosition = new Vector3(x, 0, 0);
                    return end;
                }
                var line = new GameObject("Line", typeof(RectTransform), typeof(Image), typeof(UILineRenderer));
                line.transform.SetParent(canvas.transform, false);
                line.GetComponent<UILineRenderer>().SetObjects(End(0), End(100));
                PlayerLoop.RunFrame();

                Assert.Equal(100f, ((RectTransform)line.transform).sizeDelta.x, 3);
            }
            finally
            {
                PlayerLoop.Reset();
            }
        }

        [Fact]
        public void ADisposedCancellationSourceIsNotKeptByTheQuitEvent()
        {
            WeakReference source = CreateAndDispose();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
            Assert.False(source.IsAlive);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static WeakReference CreateAndDispose()
        {
            var source = new UnityCancellationTokenSource();
            source.Dispose();
            return new WeakReference(source);
        }

        private static CityFinder NewFinder(StandInServers servers)
        {
            return new CityFinder(new RequestsDispatcher(servers.LoadServersConfig()),
                new CacheParameters(StandInServers.NewFolder(), "city_", "json"));
        }

        private static TilerTile[] Tiles(GameObject view, int zoom)
        {
            return view.GetComponentsInChildren<TilerTile>().Where(t => t.Zoom == zoom).ToArray();
        }

        private static bool Loaded(GameObject view, int zoom, int count)
        {
            TilerTile[] tiles = Tiles(view, zoom);
            return tiles.Length == count && tiles.All(t => t.GetComponent<RawImage>().enabled && t.GetComponent<RawImage>().texture != null);
        }
    }
}
