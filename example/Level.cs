using System;
using Assets.Src;
using Assets.Src.GridLayout;
using Assets.Src.Mobs;
using Assets.Src.Pathfinding;
using Assets.Src.Towers;
using Dossamer.PanZoom;
using EngineStandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Grid = Assets.Src.GridLayout.Grid;

namespace Example
{
    /// <summary>
    /// The level scene, built in code from the game's own classes as the editor would have saved
    /// it. Art is a blank placeholder.
    /// </summary>
    public class Level
    {
        public Grid Grid;
        public Pathfinder Pathfinder;
        public TicketMaster TicketMaster;
        public PlayerCurrency PlayerCurrency;
        public PanZoomBehavior PanZoom;
        public TileOccupant Spawn;
        public TileOccupant Goal;
        public TileOccupant Wall;
        public TileOccupant Barricade;
        public LevelSpawner LevelSpawner;
        public Creature CreaturePrefab;
        public Tower TowerPrefab;
        public ScriptableTower ArrowTower;
        public TowerUi Shop;
        public TowerListUi TowerList;
        public MoneyUI Money;
        public WaypointPathRenderer PathRenderer;

        /// <summary>
        /// Loads the level; configure can change the scene after it is built, before it wakes.
        /// </summary>
        public static Level Load(Action<Level> configure = null)
        {
            var level = new Level();
            Host.LoadScene("Level", () =>
            {
                level.Build();
                configure?.Invoke(level);
            });
            return level;
        }

        private void Build()
        {
            Grid = Add<Grid>("Grid", 0, 0);
            Grid.gridSize = 40;
            // The tiles that the editor saves with the scene; in edit mode Grid.Awake doesn't run.
            Grid.RegenerateGrid();
            Pathfinder = Add<Pathfinder>("Pathfinder", 0, 0);
            Pathfinder.grid = Grid;
            TicketMaster = Add<TicketMaster>("TicketMaster", 0, 0);
            TicketMaster.threadPoolCount = 2;
            PlayerCurrency = Add<PlayerCurrency>("PlayerCurrency", 0, 0);
            PanZoom = Add<PanZoomBehavior>("Main Camera", 0, 0, -10);
            PanZoom.gameObject.AddComponent<Camera>();

            Spawn = Occupant("Spawn", -15, 0, 2, 2);
            Spawn.CanWalkThrough = true;
            Goal = Occupant("Goal", 15, 0, 2, 2);
            Goal.CanWalkThrough = true;
            Wall = Occupant("Wall", 0, -3, 1, 6);
            Barricade = Occupant("Barricade", 8, -4, 1, 12);
            Barricade.Destroyable = true;
            Barricade.Health = 3;
            Pathfinder.defaultStartingPoint = Spawn;
            Pathfinder.endPoint = Goal;

            CreaturePrefab = CreateCreaturePrefab();
            ArrowTower = ScriptableObject.CreateInstance<ScriptableTower>();
            ArrowTower.name = "Arrow tower";
            TowerPrefab = CreateTowerPrefab(ArrowTower);

            LevelSpawner = Add<LevelSpawner>("LevelSpawner", 0, 0);
            LevelSpawner.defaultWaypoints = new[] { Spawn.transform, Add<Transform>("Waypoint north", 0, 6), Goal.transform };
            LevelSpawner.rounds = new[]
            {
                new Round
                {
                    roundStart = RoundStart.StartWithPreviousDelayed,
                    roundDelay = 1,
                    waves = new[] { new Wave { mobs = new[] { new Mob { MobPrefab = CreaturePrefab.gameObject, mobCount = 3, spawnRate = 1 } } } }
                },
                new Round
                {
                    roundStart = RoundStart.WaitForPreviousToFinish,
                    waves = new[]
                    {
                        new Wave
                        {
                            mobs = new[] { new Mob { MobPrefab = CreaturePrefab.gameObject, mobCount = 2, spawnRate = 1 } },
                            waypoints = new[] { Spawn.transform, Add<Transform>("Waypoint south", 0, -7), Goal.transform }
                        }
                    }
                }
            };

            TowerList = Add<TowerListUi>("Shop", 0, 0);
            Shop = Add<TowerUi>("Arrow tower button", 0, 0, 0, TowerList.transform);
            Shop.tower = ArrowTower;
            Shop.towerPrefab = TowerPrefab;
            Shop.towerButton = Shop.gameObject.AddComponent<Button>();
            Shop.icon = Add<Image>("Icon", 0, 0, 0, Shop.transform);
            Shop.price = Add<TextMeshProUGUI>("Price", 0, 0, 0, Shop.transform);
            TowerList.towers = new[] { Shop };
            Money = Add<MoneyUI>("Money", 0, 0);
            Money.money = Money.gameObject.AddComponent<TextMeshProUGUI>();

            var linePrefab = Host.Prefab("Path line");
            linePrefab.AddComponent<LineRenderer>().material = new Material();
            linePrefab.AddComponent<ScrollingTexture>();
            PathRenderer = Add<WaypointPathRenderer>("Path preview", 0, 0);
            PathRenderer.linePrefab = linePrefab;
            PathRenderer.towerListUi = TowerList;

            var performanceTest = Add<PathfinderPerformanceTest>("Pathfinder performance test", 0, 0);
            performanceTest.pathfinder = Pathfinder;
            performanceTest.grid = Grid;
        }

        private TileOccupant Occupant(string name, float x, float y, uint width, uint height)
        {
            var occupant = Add<TileOccupant>(name, x, y);
            occupant.Width = width;
            occupant.Height = height;
            return occupant;
        }

        private static Creature CreateCreaturePrefab()
        {
            var prefab = Host.Prefab("Creature");
            var creature = prefab.AddComponent<Creature>();
            creature.health = 30;
            creature.mainSprite = prefab.AddComponent<SpriteRenderer>();
            prefab.AddComponent<CircleCollider2D>().radius = 0.4f;
            var healthBar = Add<HealthBar>("Health bar", 0, 0.6f, 0, prefab.transform);
            healthBar.damagableGameObject = prefab;
            healthBar.hideHealthBarAfterSeconds = 3;
            healthBar.healthImageFill = Add<Image>("Fill", 0, 0.6f, 0, healthBar.transform);
            return creature;
        }

        private static Tower CreateTowerPrefab(ScriptableTower specifications)
        {
            var prefab = Host.Prefab("Arrow tower");
            var projectile = Host.Prefab("Arrow");
            projectile.AddComponent<Projectile>().speed = 10;
            var tower = prefab.AddComponent<Tower>();
            tower.towerSpecifications = specifications;
            tower.projectilePrefab = projectile;
            tower.rangeCollider = prefab.AddComponent<CircleCollider2D>();
            tower.rangeCollider.isTrigger = true;
            tower.projectileStartPosition = Add<Transform>("Projectile start", 1, 1, 0, prefab.transform);
            prefab.AddComponent<GridSnap>();

            var range = Add<RangeIndicator>("Range", 1, 1, 0, prefab.transform);
            range.gameObject.AddComponent<SpriteRenderer>();
            range.tower = tower;
            range.greenColor = Color.green;
            range.redColor = Color.red;

            var tiles = Add<GridUi>("Tiles", 0, 0, 0, prefab.transform);
            tiles.tower = tower;
            tiles.notOccupiedColor = Color.green;
            tiles.occupiedColor = Color.red;
            tiles.tiles = new[]
            {
                Add<Image>("Tile", 0, 0, 0, tiles.transform), Add<Image>("Tile", 1, 0, 0, tiles.transform),
                Add<Image>("Tile", 0, 1, 0, tiles.transform), Add<Image>("Tile", 1, 1, 0, tiles.transform)
            };

            var axes = Add<CoordinateSystemUi>("Axes", 0, 0, 0, prefab.transform);
            axes.tower = tower;
            axes.axises = new[] { Add<RawImage>("X axis", 0, 0, 0, axes.transform), Add<RawImage>("Y axis", 0, 0, 0, axes.transform) };
            return tower;
        }

        /// <summary>
        /// A new object at the position, under the parent if one is given, with the component.
        /// </summary>
        private static T Add<T>(string name, float x, float y, float z = 0, Transform parent = null) where T : Component
        {
            var gameObject = new GameObject(name);
            gameObject.transform.parent = parent;
            gameObject.transform.localPosition = new Vector3(x, y, z);
            return typeof(T) == typeof(Transform) ? (T)(Component)gameObject.transform : gameObject.AddComponent<T>();
        }
    }
}
