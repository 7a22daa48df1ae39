/*
 * Pathfinder finds routes across the grid with a weighted A* search and returns each route as a
 * stack of points with the start on top. Callers using the two-tile GetPath go through a cache
 * keyed by start and then end location. When the grid reports an invalidation, the cache is
 * cleared and its version is bumped, so a search that was running during the change is not stored.
 * The search queues candidate nodes by Cost, keeps closed nodes per location, and gives up after
 * maxClosedNodes closed nodes. Neighbours are the orthogonal tiles, plus the diagonal tiles when
 * none of the orthogonal tiles holds an occupant.
 */
using Assets.Src.Extensions;
using Assets.Src.GridLayout;
using Priority_Queue;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Grid = Assets.Src.GridLayout.Grid;

namespace Assets.Src.Pathfinding
{
    public class Pathfinder : MonoBehaviour
    {
        public TileOccupant defaultStartingPoint;
        public TileOccupant endPoint;
        public Grid grid;
        /// <summary>
        /// Once this many nodes have been closed, the search stops and returns an empty stack.
        /// </summary>
        public int maxClosedNodes = 2000;
        /// <summary>
        /// The Manhattan distance to the goal is multiplied by this value and truncated to uint
        /// before it is added to a successor's cost.
        /// </summary>
        public float heuristicImpact = 10;
        public bool punishChangeDirection = true;
        /// <summary>
        /// This is added to a successor's traversal cost when its step points another way than the
        /// step into its parent.
        /// </summary>
        public int changeDirectionPunishment = 20;
        /// <summary>
        /// When false, a location is never queued again once it is closed. When true, it is queued
        /// again only if the new path has a lower traversal cost.
        /// </summary>
        public bool reopenClosedNodes = false;
        public delegate void OnPathsInvalidatedDelegate(IReadOnlyList<IReadOnlyList<Point2D>> invalidatedPaths);


        /// <summary>
        /// The outer key is the start location and the inner key is the end location, so one start
        /// can hold routes to many ends.
        /// </summary>
        private Dictionary<Point2D,Dictionary<Point2D, Stack<Point2D>>> pathCache = new Dictionary<Point2D,Dictionary<Point2D, Stack<Point2D>>>();
        /// <summary>
        /// Counts the cache clears, under the same lock, so that a path searched while the grid
        /// changed is not cached.
        /// </summary>
        private int pathCacheVersion;

        /// <summary>
        /// Each invalidated path is passed as an array taken from its cached stack.
        /// </summary>
        public event OnPathsInvalidatedDelegate OnPathsInvalidated;

        void Awake()
        {
            // This subscribes to the first Grid found in the scene, while the searches read tiles
            // from the grid field.
            var grid = FindObjectOfType<Grid>();
            grid.OnGridInvalidated += ClearPathCache;
        }

        /// <summary>
        /// The paths are collected before Clear so listeners can see which routes were dropped. The
        /// event is raised while the lock is still held.
        /// </summary>
        void ClearPathCache()
        {
            lock (pathCache)
            {
                var invalidatedPaths = pathCache.SelectMany(paths => paths.Value.Select(path => path.Value.ToArray())).ToList();
                pathCache.Clear();
                pathCacheVersion++;
                Debug.Log("Cleared path cache");
                OnPathsInvalidated?.Invoke(invalidatedPaths);
            }
        }

        /// <summary>
        /// Both the lookup and the store go through Clone, and null means that no entry exists for
        /// this pair.
        /// </summary>
        Stack<Point2D> GetCachedPath(Point2D startLocation, Point2D endLocation)
        {
            lock(pathCache)
            {
                if(pathCache.TryGetValue(startLocation, out var paths))
                {
                    if(paths.TryGetValue(endLocation, out var path))
                    {
                        return path.Clone();
                    }
                }
            }
            return null;
        }

        void AddCachedPath(Point2D startLocation, Point2D endLocation, Stack<Point2D> path, int version)
        {
            lock (pathCache)
            {
                if (version != pathCacheVersion) return;
                if (!pathCache.TryGetValue(startLocation, out var pathsForStart))
                {
                    pathsForStart = new Dictionary<Point2D, Stack<Point2D>>();
                    pathCache.Add(startLocation, pathsForStart);
                }

                pathsForStart[endLocation] = path.Clone();
            }
        }

        /// <summary>
        /// This returns the path points equal to any of the given points, in path order, with
        /// repeats kept.
        /// </summary>
        public Point2D[] GetIntersectionsWithPath(IEnumerable<Point2D> path, params Point2D[] points)
        {
            return path.Where(pathPoint => points.Any(p => pathPoint == p)).ToArray();
        }

        /// <summary>
        /// From each array it picks the tile with the smallest x + y.
        /// </summary>
        public Stack<Point2D> GetPath(Tile[] startTiles, Tile[] endTiles)
        {
            return GetPath(LowerLeftTile(startTiles), LowerLeftTile(endTiles));
        }

        public Stack<Point2D> GetPath(Tile startTile, Tile endTile)
        {
            int version;
            // The version is read before the cache lookup. If the grid is invalidated during the
            // search, for example moving the version from 3 to 4, AddCachedPath sees 3 and skips
            // storing the path.
            lock (pathCache) version = pathCacheVersion;
            var cachedPath = GetCachedPath(startTile.location,endTile.location);
            if(cachedPath != null)
            {
                Debug.Log("Used the path cache");
                return cachedPath;
            }

            Debug.Log($"Calculated a new path between {startTile.location} and {endTile.location}");
            // Fresh paths are always searched without an extra occupant. An empty stack (no route
            // found) is cached as well, and later calls get that empty stack back until the cache
            // is cleared. A path searched while the cache was cleared is returned but not cached.
            var newPath = GetPath(startTile, endTile, null);
            AddCachedPath(startTile.location,endTile.location,newPath,version);
            return newPath;
        }

        public Stack<Point2D> GetPath(Tile startTile, Tile endTile,ITileOccupant additionalTileOccupant)
        {
            return GetPath(startTile, endTile, additionalTileOccupant, out _);
        }

        /// <summary>
        /// closedOutput receives every node closed during the search, whether or not the goal was
        /// found.
        /// </summary>
        public Stack<Point2D> GetPath(Tile startTile, Tile endTile, ITileOccupant additionalTileOccupant,out List<PathfinderNode> closedOutput)
        {
            var open = new SimplePriorityQueue<PathfinderNode, double>();
            var closed = new Dictionary<Point2D, IList<PathfinderNode>>();

            var currentNode = new PathfinderNode()
            {
                Heuristic = GetHeuristics(endTile, startTile),
                TraversalCost = 0,
                X = startTile.location.x,
                Y = startTile.location.y
            };
            open.Enqueue(currentNode, currentNode.Cost);

            int numClosed = 0;
            while (open.Count > 0 && numClosed < maxClosedNodes)
            {
                currentNode = open.Dequeue();
                // A location can gather several closed nodes when reopenClosedNodes lets it be
                // queued again.
                closed.AddOrCreate(currentNode.Location, currentNode);
                numClosed++;

                if (HasReachedGoal(endTile.location, currentNode))
                {
                    closedOutput = closed.SelectMany(lists => lists.Value).ToList();
                    // The goal test runs when a node is taken off the queue, not when it is added.
                    return GetGoalPath(closed, currentNode);
                }

                var adjacentTiles = GetAdjacentTiles(currentNode.X, currentNode.Y, additionalTileOccupant);

                AddSuccessors(currentNode, open, closed, adjacentTiles, endTile);
            }
            closedOutput = closed.SelectMany(lists => lists.Value).ToList();
            return new Stack<Point2D>();
        }


        void AddSuccessors(PathfinderNode parentNode, SimplePriorityQueue<PathfinderNode, double> open, Dictionary<Point2D, IList<PathfinderNode>> closed, Dictionary<Point2D, Tile> adjacentTiles, Tile endTile)
        {
            foreach (var tile in adjacentTiles)
            {
                var node = GetNodeFromTile(parentNode, endTile, tile.Value);
                if (punishChangeDirection && parentNode.ParentLocation.HasValue)
                {
                    var parentDirection = parentNode.ParentLocation.Value - parentNode.Location;
                    var newDirection = parentNode.Location - node.Location;
                    if (parentDirection != newDirection)
                    {
                        node.TraversalCost += changeDirectionPunishment;
                    }
                }

                // The open-queue check rejects the new node when a node with the same X and Y is
                // already queued at no higher cost; a cheaper one is queued beside it and comes out
                // first.
                if (HasNodeWithLowerCost(node, open)) continue;
                if (HasNodeWithLowerCost(node, closed, reopenClosedNodes)) continue;

                open.Enqueue(node, node.Cost);
            }
        }

        private PathfinderNode GetNodeFromTile(PathfinderNode parentNode, Tile endTile, Tile tile)
        {
            var xDist = parentNode.X - tile.location.x;
            var yDist = parentNode.Y - tile.location.y;
            var distFromParent = Math.Abs(xDist) + Math.Abs(yDist);
            // A parent at (0,0) with cost 3 and an empty diagonal tile (1,1) gives 1 + 3 + 2 = 6.
            // With the goal at (4,1) and heuristicImpact 10, the heuristic is 30, so Cost is 36.
            double traversalCost = 1 + parentNode.TraversalCost + distFromParent + (tile.tileOccupant?.GetTraversalCost() ?? 0);
            uint heuristics = (uint)(heuristicImpact * GetHeuristics(endTile, tile));

            return new PathfinderNode
            {
                X = tile.location.x,
                Y = tile.location.y,
                Heuristic = heuristics,
                TraversalCost = traversalCost,
                ParentX = parentNode.X,
                ParentY = parentNode.Y
            };
        }

        bool HasNodeWithLowerCost(PathfinderNode newNode, SimplePriorityQueue<PathfinderNode, double> nodes)
        {
            // PathfinderNode equality compares only X and Y, so the queue lookup matches any
            // queued node on the same cell.
            if (nodes.TryGetPriority(newNode, out var cost) && cost <= newNode.Cost)
            {
                return true;
            }

            return false;

        }

        bool HasNodeWithLowerCost(PathfinderNode newNode, Dictionary<Point2D, IList<PathfinderNode>> closed, bool reopenNodes = false)
        {
            if (closed.TryGetValue(newNode.Location, out var cNodes))
            {
                foreach (var cNode in cNodes)
                {
                    // When reopening is off, any closed node at this location rejects the new one.
                    if (cNode.Location == newNode.Location && (!reopenNodes || cNode.TraversalCost <= newNode.TraversalCost))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// This is the Manhattan distance between the two tile locations.
        /// </summary>
        static uint GetHeuristics(Tile target, Tile start)
        {
            int dx = target.location.x - start.location.x;
            int dy = target.location.y - start.location.y;
            return (uint)(Math.Abs(dx) + Math.Abs(dy));
        }

        static bool HasReachedGoal(Point2D point, PathfinderNode node)
        {
            return node.X == point.x && node.Y == point.y;
        }

        /// <summary>
        /// The path is rebuilt from the goal back to the start by following parent locations
        /// through closed. The push order leaves the start on top.
        /// </summary>
        Stack<Point2D> GetGoalPath(Dictionary<Point2D, IList<PathfinderNode>> closed, PathfinderNode? goalPathNode)
        {
            var goalPath = new Stack<Point2D>();
            goalPath.Push(goalPathNode.Value.Location);

            while (goalPathNode is {ParentLocation: {}})
            {
                // The first node closed at the parent location stands for that cell.
                goalPathNode = closed[goalPathNode.Value.ParentLocation.Value].FirstOrDefault();
                if (goalPathNode is { })
                {
                    goalPath.Push(goalPathNode.Value.Location);
                }
            }

            return goalPath;
        }

        /// <summary>
        /// Points outside the grid are skipped, so an edge or corner cell gets fewer neighbours.
        /// </summary>
        Dictionary<Point2D, Tile> GetAdjacentTiles(int x, int y, ITileOccupant additionalTileOccupant)
        {
            var resultTiles = new Dictionary<Point2D, Tile>();
            var hasAdjacentTiles = false;
            var adjacentPointsOrtho = new Point2D[]
            {
                new Point2D(x + 1, y),
                new Point2D(x, y + 1),
                new Point2D(x - 1, y),
                new Point2D(x, y - 1)
            };

            foreach (var point in adjacentPointsOrtho)
            {
                if (grid.TryGetTile(point, out var tile))
                {
                    tile = TileFromAdditionalOccupant(additionalTileOccupant, point, tile);
                    resultTiles.Add(point, tile);

                    hasAdjacentTiles = hasAdjacentTiles || tile.tileOccupant != null;
                }
            }

            // Diagonal neighbours are added only when no orthogonal neighbour holds an occupant,
            // so moves beside occupied tiles stay orthogonal.
            if (hasAdjacentTiles) return resultTiles;

            var adjacentPointsDiagonal = new Point2D[]
            {
                new Point2D(x + 1, y + 1),
                new Point2D(x - 1, y + 1),
                new Point2D(x + 1, y - 1),
                new Point2D(x - 1, y - 1)
            };

            foreach (var point in adjacentPointsDiagonal)
            {
                if (grid.TryGetTile(point, out var tile))
                {
                    tile = TileFromAdditionalOccupant(additionalTileOccupant, point, tile);
                    resultTiles.Add(point, tile);
                }
            }

            return resultTiles;
        }

        /// <summary>
        /// An empty tile covered by the extra occupant is replaced by a new Tile that holds that
        /// occupant. This lets a search treat the occupant as placed without changing the grid.
        /// </summary>
        Tile TileFromAdditionalOccupant(ITileOccupant additionalTileOccupant,Point2D adjacentPoint,Tile adjacentTile)
        {
            if (adjacentTile.tileOccupant != null) return adjacentTile;

            var isAdjacentTileOccupied = additionalTileOccupant?.GetGridPoints().Any(p => p.Equals(adjacentPoint)) == true;
            if (isAdjacentTileOccupied)
            {
                adjacentTile = new Tile()
                {
                    location = adjacentTile.location,
                    tileOccupant = additionalTileOccupant
                };
            }

            return adjacentTile;
        }

        Tile LowerLeftTile(Tile[] tiles)
        {
            if (tiles?.Count() < 0) return null;

            return tiles.MinBy(t => t.location.x + t.location.y);
        }
    }
}
