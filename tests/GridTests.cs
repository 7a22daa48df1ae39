using System.Text.RegularExpressions;
using Assets.Src;
using EngineStandIn;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class GridTests
    {
        [Fact]
        public void PlacingClaimsFreeTilesAndRefusesBlockedOrOffGridPlaces()
        {
            var level = Level.Load();
            var box = new GameObject("Box").AddComponent<TileOccupant>();
            box.transform.position = new Vector3(-5.2f, 4.4f);
            Assert.True(box.LockInPlace());
            Assert.Equal(new Vector3(-5, 4), box.transform.position);
            Assert.Same(box, level.Grid.GetOccupant(new Point2D(-4, 5)));

            box.MoveTo(new Point2D(0, 1));
            Assert.Null(level.Grid.GetOccupant(new Point2D(-5, 4)));
            Assert.False(box.LockInPlace());
            Assert.Collection(box.TileCollisions,
                c => Assert.Equal((0, 1, level.Wall), (c.X, c.Y, c.Occupant)),
                c => Assert.Equal((0, 2, level.Wall), (c.X, c.Y, c.Occupant)));

            box.MoveTo(new Point2D(30, 30));
            Assert.Equal(new Vector3(0, 1), box.transform.position);
            box.MoveTo(new Point2D(19, 19));
            Assert.False(box.LockInPlace());
            Assert.Contains(box.TileCollisions, c => c.X == 20 && c.Y == 19 && c.Occupant == null);

            box.MoveTo(new Point2D(-5, 4));
            Assert.True(box.LockInPlace());
            level.Grid.ReleaseOccupant(box);
            Assert.False(level.Grid.IsOccupantPlaced(box));
        }

        [Fact]
        public void LevelOccupantsLockIntoTheGridWhenTheSceneHasLoaded()
        {
            TileOccupant rock = null;
            Level level = Level.Load();
            var output = Play.Output(() => level = Level.Load(l =>
            {
                rock = new GameObject("Rock").AddComponent<TileOccupant>();
                rock.transform.position = new Vector3(-1, 0);
            }));

            Assert.True(level.Wall.IsPlaced);
            Assert.Same(level.Wall, level.Grid.GetOccupant(new Point2D(0, -3)));
            Assert.Same(level.Spawn, level.Grid.GetOccupant(new Point2D(-14, 1)));
            Assert.False(rock.IsPlaced);
            Assert.Contains("could not be locked into place on scene load! Rock", output);
            // Only the loaded scene's occupants hear it, not those of the scene unloaded before.
            Assert.Equal(Object.FindObjectsOfType<TileOccupant>().Length, Regex.Matches(output, "Scene loaded").Count);
        }

        [Fact]
        public void ADestroyableOccupantLosesHealthDiesAndFreesItsTiles()
        {
            var level = Level.Load();
            IDamagable died = null;
            level.Barricade.OnDied += d => died = d;

            level.Barricade.TakeDamage(2);
            Assert.Equal(1, level.Barricade.GetCurrentHealth());
            Assert.Same(level.Barricade, level.Grid.GetOccupant(new Point2D(8, 0)));

            level.Barricade.TakeDamage(1);
            Assert.Same(level.Barricade, died);
            Assert.Null(level.Grid.GetOccupant(new Point2D(8, 0)));
            Assert.False(level.Barricade.gameObject.activeSelf);
        }

        [Fact]
        public void InTheEditorAnOccupantReSnapsToTheGridWhileItIsMoved()
        {
            Host.SetEditMode(true);
            try
            {
                var level = Level.Load();
                Host.RunFrames(1);
                Assert.Same(level.Wall, level.Grid.GetOccupant(new Point2D(0, -3)));

                level.Wall.transform.position = new Vector3(3.4f, 5.6f);
                Play.Until(() => level.Grid.GetOccupant(new Point2D(3, 6)) == level.Wall, 3);
                Assert.Equal(new Vector3(3, 6), level.Wall.transform.position);
                Assert.Null(level.Grid.GetOccupant(new Point2D(0, -3)));
            }
            finally
            {
                Host.SetEditMode(false);
            }
        }
    }
}
