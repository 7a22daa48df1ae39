/*
 * Tests for the shop and what surrounds it: buying and dropping towers, placement colors, path
 * preview lines, camera drag counting and object pooling. Each test loads a level, steps it with
 * Host frames or waits with Play.Until, then checks scene state. Shop drags go either through
 * Host.Drag or through direct OnBeginDrag and OnEndDrag calls, which lets a test act between the
 * start and the drop of a drag.
 */
using System.Linq;
using Assets.Src.Towers;
using EngineStandIn;
using Example;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class ShopTests
    {
        /// <summary>
        /// Loads a level whose spawner has an empty round array and runs one frame before handing
        /// it back.
        /// </summary>
        private static Level LevelWithoutMobs()
        {
            var level = Level.Load(l => l.LevelSpawner.rounds = new Round[0]);
            Host.RunFrames(1);
            return level;
        }

        /// <summary>
        /// Counting the Tower objects in the scene is how the tests tell whether a drag ended in a
        /// purchase.
        /// </summary>
        private static Tower[] Towers() => Object.FindObjectsOfType<Tower>();

        [Fact]
        public void BuyingATowerPlacesItUnderThePointerAndSpendsItsPriceUnlessBlockedOrUnaffordable()
        {
            var level = LevelWithoutMobs();
            // The pointer goes to (-3, 7) but the tower is expected on grid point (-4, 8), which
            // fixes how the snap maps a pointer position onto the grid.
            Host.Drag(level.Shop.gameObject, new Vector3(-3, 7), 5);
            var tower = Assert.Single(Towers());
            Assert.True(tower.IsPlaced);
            Assert.Same(tower, level.Grid.GetOccupant(new Point2D(-4, 8)));
            Assert.Equal(100, level.PlayerCurrency.CurrentCurrency);

            // Grid point (0, 0) is held by the wall, so this drop must add no tower and spend
            // nothing.
            Host.Drag(level.Shop.gameObject, new Vector3(1, -1), 5);
            Assert.Single(Towers());
            Assert.Same(level.Wall, level.Grid.GetOccupant(new Point2D(0, 0)));
            Assert.Equal(100, level.PlayerCurrency.CurrentCurrency);

            // With 10 spent by hand mid-drag, the drop leaves still one tower and exactly 90
            // currency, so the drop charged no price.
            level.Shop.OnBeginDrag(new PointerEventData());
            level.PlayerCurrency.DoSpend(10);
            level.Shop.OnEndDrag(new PointerEventData());
            Assert.Single(Towers());
            Assert.Equal(90, level.PlayerCurrency.CurrentCurrency);

            // After a frame with 90 left, the button is non-interactable and the icon takes the
            // button's disabled color; a later drag to another spot buys nothing.
            Host.RunFrames(1);
            Assert.False(level.Shop.towerButton.interactable);
            Assert.Equal(level.Shop.towerButton.colors.disabledColor, level.Shop.icon.color);
            Host.Drag(level.Shop.gameObject, new Vector3(7, 7), 5);
            Assert.Single(Towers());
            Assert.Equal(90, level.PlayerCurrency.CurrentCurrency);
        }

        [Fact]
        public void WhileATowerIsPlacedItsRangeTilesAndAxesShowWhereItFits()
        {
            var level = LevelWithoutMobs();
            // Starting a drag alone creates the tower being placed, which TowerList exposes.
            level.Shop.OnBeginDrag(new PointerEventData());
            var tower = (Tower)level.TowerList.GetCurrentPlacingTower();
            var range = tower.GetComponentsInChildren<RangeIndicator>().Single().GetComponent<SpriteRenderer>();
            var tiles = tower.GetComponentsInChildren<GridUi>().Single().tiles;
            var axes = tower.GetComponentsInChildren<RawImage>();

            // At (-1, 0) the range turns red and the four footprint tiles alternate green and red;
            // the range size is read from its x scale.
            tower.GetComponent<GridSnap>().Move(new Vector3(-1, 0));
            Host.RunFrames(1);
            Assert.True(range.enabled);
            Assert.Equal(6, range.transform.localScale.x);
            Assert.Equal(Color.red, range.color);
            Assert.Equal(new[] { Color.green, Color.red, Color.green, Color.red }, tiles.Select(t => t.color));
            Assert.All(axes, a => Assert.True(a.enabled));

            // At (-6, 5) all footprint tiles are free, so the range and every tile turn green.
            tower.GetComponent<GridSnap>().Move(new Vector3(-6, 5));
            Host.RunFrames(1);
            Assert.Equal(Color.green, range.color);
            Assert.All(tiles, t => Assert.Equal(Color.green, t.color));

            // After the drop and one frame, the range, tiles and axis images all switch off.
            level.Shop.OnEndDrag(new PointerEventData());
            Host.RunFrames(1);
            Assert.True(tower.IsPlaced);
            Assert.False(range.enabled);
            Assert.All(tiles, t => Assert.False(t.enabled));
            Assert.All(axes, a => Assert.False(a.enabled));
        }

        [Fact]
        public void ThePathPreviewDrawsEveryRouteTheWavesWalkAndScrolls()
        {
            var level = Level.Load();
            // Waits for four preview lines, then two more frames so the texture offset has moved
            // from zero.
            Play.Until(() => Object.FindObjectsOfType<LineRenderer>().Length == 4, 3);
            Host.RunFrames(2);
            var lines = Object.FindObjectsOfType<LineRenderer>();
            bool Passes(LineRenderer line, Vector3 point) =>
                Enumerable.Range(0, line.positionCount).Any(i => (line.GetPosition(i) - point).magnitude < 1);
            // The points are tile centers at depth -13; a line passes one when any of its vertices
            // lies within one unit.
            Assert.Contains(lines, l => Passes(l, new Vector3(0.5f, 6.5f, -13)));
            Assert.Contains(lines, l => Passes(l, new Vector3(0.5f, -6.5f, -13)));
            Assert.NotEqual(Vector2.zero, lines[0].material.mainTextureOffset);

            // A line on another staticNumber scrolls too, and so do the lines left once the master
            // is gone.
            var other = new GameObject("Other line");
            // The object stays inactive while its components are set up, so staticNumber is
            // already 1 when it activates.
            other.SetActive(false);
            other.AddComponent<LineRenderer>().material = new Material();
            other.AddComponent<ScrollingTexture>().staticNumber = 1;
            other.SetActive(true);
            // Only lines[3] stays active; its offset must still change over the next two frames.
            lines.Take(3).ToList().ForEach(l => l.gameObject.SetActive(false));
            var offset = lines[3].material.mainTextureOffset;
            Host.RunFrames(2);
            Assert.NotEqual(offset, lines[3].material.mainTextureOffset);
            Assert.NotEqual(Vector2.zero, other.GetComponent<LineRenderer>().material.mainTextureOffset);
        }

        [Fact]
        public void ThePathPreviewCanShowOnlyWhileATowerIsPlacedCountingThatTower()
        {
            var level = Level.Load(l => l.PathRenderer.onlyWhenActivelyPlacingTowers = true);
            Host.RunSeconds(0.5f);
            Assert.Empty(Object.FindObjectsOfType<LineRenderer>());

            level.Grid.TryGetTile(new Point2D(-15, 0), out var spawn);
            level.Grid.TryGetTile(new Point2D(0, 6), out var north);
            // The sixth point of the path from (-15, 0) to (0, 6) is a tile that route crosses.
            var onRoute = level.Pathfinder.GetPath(spawn, north).ElementAt(5);
            level.Shop.OnBeginDrag(new PointerEventData());
            var tower = level.TowerList.GetCurrentPlacingTower();
            // With the tower on the route, no line vertex may sit on the center of any of its grid
            // points.
            tower.GetComponent<GridSnap>().Move(new Vector3(onRoute.x, onRoute.y));
            Play.Until(() => Object.FindObjectsOfType<LineRenderer>().Length == 4, 3);
            var towerTiles = tower.GetGridPoints().Select(p => new Vector3(p.x + 0.5f, p.y + 0.5f, -13)).ToArray();
            Assert.All(Object.FindObjectsOfType<LineRenderer>(), line =>
                Assert.DoesNotContain(Enumerable.Range(0, line.positionCount), i => towerTiles.Contains(line.GetPosition(i))));

            level.Shop.OnEndDrag(new PointerEventData());
            Host.RunFrames(1);
            Assert.Empty(Object.FindObjectsOfType<LineRenderer>());
        }

        [Fact]
        public void TheCameraHoldsStillWhileThePlayerDragsFromTheShop()
        {
            var level = LevelWithoutMobs();
            level.Shop.OnBeginDrag(new PointerEventData());
            // A shop drag raises the count by one and its end brings it back to zero.
            Assert.Equal(1, level.PanZoom.UiDragCount);
            level.Shop.OnEndDrag(new PointerEventData());
            Assert.Equal(0, level.PanZoom.UiDragCount);
        }

        [Fact]
        public void APoolMakesCopiesAheadHandsThemOutResetAndTakesThemBack()
        {
            var level = LevelWithoutMobs();
            var prefab = level.CreaturePrefab.gameObject;
            // The pool builds two copies ahead, yet none is found as an active creature.
            PoolManager.CreatePool(prefab, 2);
            Assert.Empty(Object.FindObjectsOfType<Assets.Src.Mobs.Creature>());

            var first = PoolManager.GetObject(prefab);
            Assert.True(first.activeSelf);
            first.GetComponent<Assets.Src.Mobs.Creature>().TakeDamage(10);
            PoolManager.Instance.ReturnObjectToQueue(first);
            Assert.False(first.activeSelf);
            // The returned copy is not the next one given out but the one after it, with health
            // reset to 30 after the damage.
            var second = PoolManager.GetObject(prefab);
            Assert.NotSame(first, second);
            Assert.Same(first, PoolManager.GetObject(prefab));
            Assert.Equal(30, first.GetComponent<Assets.Src.Mobs.Creature>().GetCurrentHealth());
            Assert.NotSame(first, PoolManager.GetObject(prefab));

            // After a new level loads, the old copy is no longer handed out.
            LevelWithoutMobs();
            Assert.NotSame(first, PoolManager.GetObject(prefab));
        }
    }
}
