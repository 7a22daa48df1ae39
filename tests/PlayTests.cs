using System.Linq;
using Assets.Src;
using Assets.Src.Mobs;
using Assets.Src.Towers;
using EngineStandIn;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class PlayTests
    {
        private static void FastMobs(Level level)
        {
            level.CreaturePrefab.movementSpeed = 30;
            level.CreaturePrefab.acceleration = 1000;
        }

        private static Creature CreatureAt(Level level, float x, float y)
        {
            var creature = PoolManager.GetObject(level.CreaturePrefab.gameObject).GetComponent<Creature>();
            creature.transform.position = new Vector3(x, y);
            return creature;
        }

        private static Transform Point(float x, float y)
        {
            var point = new GameObject("Point").transform;
            point.position = new Vector3(x, y);
            return point;
        }

        [Fact]
        public void OverlappingRoundsEachTickTheirOwnWavesAndTheLevelCompletes()
        {
            var level = Level.Load(l =>
            {
                FastMobs(l);
                l.Barricade.gameObject.SetActive(false);
                l.LevelSpawner.rounds[0].waves[0].mobs[0].mobCount = 1;
                l.LevelSpawner.rounds[1].roundStart = RoundStart.StartWithPreviousDelayed;
                l.LevelSpawner.rounds[1].roundDelay = 0.1f;
                l.LevelSpawner.rounds[1].waves[0].mobs[0].mobCount = 3;
                l.LevelSpawner.rounds[1].waves[0].mobs[0].spawnRate = 0;
            });

            var mobs = 0;
            Play.Until(() =>
            {
                var now = Object.FindObjectsOfType<Creature>().Length;
                Assert.True(now - mobs <= 1, "a wave spawned two mobs in one frame");
                mobs = now;
                return level.LevelSpawner.IsLevelCompleted;
            }, 10);
            Assert.Equal(2, level.LevelSpawner.currentRound);
        }

        [Fact]
        public void ARoundIsCompletedOnlyOnceAllItsMobsHaveComeAndDied()
        {
            var level = Level.Load();
            Host.RunFrames(1);
            var tower = PoolManager.GetObject(level.TowerPrefab.gameObject).GetComponent<Tower>();
            tower.transform.position = new Vector3(-13, 2);
            Assert.True(tower.LockInPlace());

            Play.Until(() => level.LevelSpawner.currentRound == 2, 10);
            Assert.Equal(215, level.PlayerCurrency.CurrentCurrency);
            Assert.False(level.LevelSpawner.IsLevelCompleted);
        }

        [Fact]
        public void AMobWalksEveryLegBreaksThroughTheBarricadeAndEndsAtTheGoalWithoutPay()
        {
            var level = Level.Load(l =>
            {
                FastMobs(l);
                l.LevelSpawner.rounds = new Round[0];
                l.Barricade.Health = 0.2f;
            });
            Host.RunFrames(1);
            var creature = CreatureAt(level, 0, 0);
            Vector3? end = null;
            creature.OnDied += d => end = creature.transform.position;
            var waypoints = level.LevelSpawner.defaultWaypoints;

            creature.FollowWaypoints(waypoints);
            var passedMiddle = false;
            Play.Until(() =>
            {
                passedMiddle |= ((Vector2)(creature.transform.position - waypoints[1].position)).magnitude < 1;
                return end != null;
            }, 10);

            Assert.True(passedMiddle);
            Assert.True(((Vector2)(end.Value - level.Goal.transform.position)).magnitude < 1);
            Assert.False(level.Barricade.gameObject.activeSelf);
            Assert.Equal(200, level.PlayerCurrency.CurrentCurrency);
        }

        [Fact]
        public void AMobTakesANewPathWhenTheGridChanges()
        {
            var level = Level.Load(l =>
            {
                l.LevelSpawner.rounds = new Round[0];
                l.CreaturePrefab.movementSpeed = 5;
                l.CreaturePrefab.acceleration = 1000;
            });
            Host.RunFrames(1);
            var creature = CreatureAt(level, 0, 0);
            var ended = false;
            creature.OnDied += d => ended = true;
            creature.FollowWaypoints(new[] { Point(-10, 10), Point(10, 10) });
            Play.Until(() => creature.transform.position.x > -7, 5);

            var block = new GameObject("Block").AddComponent<TileOccupant>();
            block.Width = 1;
            block.Height = 10;
            block.transform.position = new Vector3(0, 5);
            Assert.True(block.LockInPlace());
            Play.Until(() =>
            {
                Assert.NotSame(block, level.Grid.GetOccupant(new Point2D(creature.transform.position)));
                return ended;
            }, 10);
        }

        [Fact]
        public void AProjectileHitsOnlyOnceItReachesItsTarget()
        {
            var level = Level.Load(l => l.LevelSpawner.rounds = new Round[0]);
            Host.RunFrames(1);
            var creature = CreatureAt(level, 3, 0);
            var projectile = PoolManager.GetObject(level.TowerPrefab.projectilePrefab).GetComponent<Projectile>();

            projectile.SetTarget(new Vector3(-3, 0), (creature.transform, Vector3.zero, creature));
            Host.RunFrames(1);
            Assert.Equal(30, creature.GetCurrentHealth());
            Play.Until(() => !projectile.gameObject.activeSelf, 2);
            Assert.Equal(10, creature.GetCurrentHealth());
        }

        [Fact]
        public void APlacedTowerShootsTheCreatureNearestItsGoalAndAKillPays()
        {
            var level = Level.Load(l =>
            {
                l.LevelSpawner.rounds = new Round[0];
                l.CreaturePrefab.movementSpeed = 0;
            });
            Host.RunFrames(1);
            var near = CreatureAt(level, 0, 0);
            near.FollowWaypoints(new[] { Point(-4, 4), level.Goal.transform });
            var far = CreatureAt(level, 0, 0);
            far.FollowWaypoints(new[] { Point(-7, 4), level.Goal.transform });
            Play.Until(() => near.DistanceToTarget < far.DistanceToTarget && far.DistanceToTarget < int.MaxValue, 2);

            var tower = PoolManager.GetObject(level.TowerPrefab.gameObject).GetComponent<Tower>();
            tower.transform.position = new Vector3(-6, 0);
            Assert.True(tower.LockInPlace());
            Play.Until(() => !near.gameObject.activeSelf, 5);
            Assert.Equal(30, far.GetCurrentHealth());
            Assert.Equal(205, level.PlayerCurrency.CurrentCurrency);
            Play.Until(() => !far.gameObject.activeSelf, 5);
            Assert.Equal(210, level.PlayerCurrency.CurrentCurrency);
        }

        [Fact]
        public void TheMoneyIsShownOnScreen()
        {
            var level = Level.Load();
            Host.RunFrames(1);
            Assert.Equal("200", level.Money.money.text);
            level.PlayerCurrency.AddCurrency(5);
            Host.RunFrames(1);
            Assert.Equal("205", level.Money.money.text);
        }

        [Fact]
        public void AHealthBarFillsByHealthAndHidesAtFullHealthOrSomeSecondsAfterTheLastChange()
        {
            var level = Level.Load(l =>
            {
                l.LevelSpawner.rounds = new Round[0];
                l.CreaturePrefab.GetComponentsInChildren<HealthBar>().Single().hideHealthBarAfterSeconds = 0.5f;
            });
            Host.RunSeconds(0.6f);
            var creature = CreatureAt(level, 3, 0);
            var fill = creature.GetComponentsInChildren<Image>().Single();
            Host.RunFrames(1);
            Assert.False(fill.enabled);

            creature.TakeDamage(15);
            Host.RunFrames(1);
            Assert.True(fill.enabled);
            Assert.Equal(0.5f, fill.fillAmount);
            Host.RunSeconds(0.3f);
            Assert.True(fill.enabled);
            Host.RunSeconds(0.3f);
            Assert.False(fill.enabled);

            creature.TakeDamage(6);
            Host.RunFrames(1);
            Assert.True(fill.enabled);
            Assert.Equal(0.3f, fill.fillAmount, 3);
        }
    }
}
