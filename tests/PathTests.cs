using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Assets.Src;
using Assets.Src.Pathfinding;
using EngineStandIn;
using Example;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class PathTests
    {
        [Fact]
        public void PathsGoRoundOccupantsAreCachedAndClearedWhenTheGridChanges()
        {
            var level = Level.Load();
            level.Grid.TryGetTile(new Point2D(-5, 0), out var start);
            level.Grid.TryGetTile(new Point2D(5, 0), out var end);

            var path = level.Pathfinder.GetPath(start, end);
            Assert.Equal(new Point2D(-5, 0), path.First());
            Assert.Equal(new Point2D(5, 0), path.Last());
            Assert.DoesNotContain(path, p => level.Grid.GetOccupant(p) != null);
            Assert.All(path.Zip(path.Skip(1)), step => Assert.True((step.First - step.Second).Magnitude < 1.5f));

            Stack<Point2D> cached = null;
            var output = Play.Output(() => cached = level.Pathfinder.GetPath(start, end));
            Assert.Contains("Used the path cache", output);
            path.Pop();
            Assert.Equal(path.Count + 1, cached.Count);

            IReadOnlyList<IReadOnlyList<Point2D>> invalidated = null;
            level.Pathfinder.OnPathsInvalidated += paths => invalidated = paths;
            var box = new GameObject("Box").AddComponent<TileOccupant>();
            box.transform.position = new Vector3(cached.ElementAt(3).x, cached.ElementAt(3).y);
            box.LockInPlace();
            Assert.Contains(invalidated, p => p.SequenceEqual(cached));
            Assert.DoesNotContain(level.Pathfinder.GetPath(start, end), p => level.Grid.GetOccupant(p) == box);

            var onPath = level.Pathfinder.GetPath(start, end).ElementAt(3);
            var preview = new GameObject("Preview").AddComponent<TileOccupant>();
            preview.transform.position = new Vector3(onPath.x, onPath.y);
            Assert.DoesNotContain(level.Pathfinder.GetPath(start, end, preview), p => preview.GetGridPoints().Contains(p));
            Assert.Contains(onPath, level.Pathfinder.GetPath(start, end));
        }

        /// <summary>
        /// Holds a path search on the given thread once it weighs this occupant's tiles.
        /// </summary>
        private class HeldOccupant : TileOccupant
        {
            public Thread HeldThread;
            public readonly ManualResetEventSlim Reached = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Go = new ManualResetEventSlim();

            public override uint GetTraversalCost()
            {
                if (Thread.CurrentThread == HeldThread)
                {
                    Reached.Set();
                    Go.Wait();
                }

                return base.GetTraversalCost();
            }
        }

        [Fact]
        public void APathSearchedWhileTheGridChangesIsNotCached()
        {
            var level = Level.Load();
            level.Grid.TryGetTile(new Point2D(-5, 0), out var start);
            level.Grid.TryGetTile(new Point2D(5, 0), out var end);
            var held = new GameObject("Held").AddComponent<HeldOccupant>();
            held.Width = held.Height = 1;
            held.CanWalkThrough = true;
            held.transform.position = new Vector3(5, 0);
            Assert.True(held.LockInPlace());
            var onPath = level.Pathfinder.GetPath(start, end, null).ElementAt(3);

            Stack<Point2D> searched = null;
            held.HeldThread = new Thread(() => searched = level.Pathfinder.GetPath(start, end));
            held.HeldThread.Start();
            Assert.True(held.Reached.Wait(5000));
            var box = new GameObject("Box").AddComponent<TileOccupant>();
            box.transform.position = new Vector3(onPath.x, onPath.y);
            Assert.True(box.LockInPlace());
            held.Go.Set();
            held.HeldThread.Join();

            Assert.Contains(onPath, searched);
            Assert.DoesNotContain(level.Pathfinder.GetPath(start, end), p => level.Grid.GetOccupant(p) == box);
        }

        [Fact]
        public void TicketsAreServedByPriorityAndReachTheirListenerOnTheMainThreadAFewPerFrame()
        {
            TicketMaster master = null;
            Host.LoadScene("Tickets", () =>
            {
                master = new GameObject("TicketMaster").AddComponent<TicketMaster>();
                master.threadPoolCount = 1;
            });
            var delivered = new List<string>();
            var mainThread = Thread.CurrentThread;
            Ticket Ask(string name, TicketPriority priority, System.Func<object> work = null) =>
                master.GetTicket(new TicketRequest(0, priority, result =>
                {
                    Assert.Same(mainThread, Thread.CurrentThread);
                    delivered.Add((string)result);
                }, work ?? (() => name)));

            var taken = new ManualResetEventSlim();
            var gate = new ManualResetEventSlim();
            var running = Ask("running", TicketPriority.Low, () =>
            {
                taken.Set();
                gate.Wait();
                return "running";
            });
            Assert.True(taken.Wait(5000));
            var returnedRan = false;
            Ask("low", TicketPriority.Low);
            Ask("medium", TicketPriority.Medium);
            Ask("high", TicketPriority.High);
            master.ReturnTicket(Ask("returned", TicketPriority.High, () => returnedRan = true));
            master.ReturnTicket(running);
            gate.Set();
            Thread.Sleep(1000);

            Host.RunFrames(1);
            Assert.Equal(new[] { "high" }, delivered);
            Host.RunFrames(1);
            Assert.Equal(new[] { "high", "medium", "low" }, delivered);
            Assert.False(returnedRan);

            Host.LoadScene("Next", () => { });
            Thread.Sleep(300);
            var ranAfterUnload = false;
            Ask("late", TicketPriority.High, () => ranAfterUnload = true);
            Thread.Sleep(500);
            Assert.False(ranAfterUnload);
        }

        [Fact]
        public void KeyPTimesThePathfinderAndLogsIt()
        {
            Level.Load();
            Host.RunFrames(1);
            var output = Play.Output(() => Host.PressKey(KeyCode.P));
            Assert.Matches(@"Calculated 3 paths in [\d.]+s with .* path/s", output);
        }
    }
}
