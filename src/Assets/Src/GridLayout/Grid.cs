/*
 * Holds a square grid of tiles centred on the origin and records which occupant sits on each tile.
 * Awake builds the tile array and raises OnGridInvalidated. A dictionary keyed by location is
 * built from the array on first lookup and dropped when the grid is regenerated. OccupyTiles and
 * ReleaseOccupant change occupants and raise the invalidation event for listeners, while collision
 * tests and lookups read through the same dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Src.Extensions;
using UnityEngine;

namespace Assets.Src.GridLayout
{
    public class Grid : MonoBehaviour
    {
        public delegate void OnGridInvalidatedDelegate();
        public event OnGridInvalidatedDelegate OnGridInvalidated;
        /// <summary>
        /// The tile list the lookup dictionary is built from, kept serialized but hidden in the
        /// inspector.
        /// </summary>
        [SerializeField] [HideInInspector] public Tile[] tiles;
        public int gridSize = 200;
        public bool debugOutput = true;
        /// <summary>
        /// Null until the first lookup and reset by RegenerateGrid, so lookups rebuild from the
        /// current array.
        /// </summary>
        Dictionary<Point2D, Tile> tileCache;

        private void Awake()
        {
            RegenerateGrid();
            OnGridInvalidated?.Invoke();
        }

        public void RegenerateGrid()
        {
            var tileList = new List<Tile>(gridSize * gridSize);
            var halfGridSize = gridSize / 2;
            // Covers -half to half-1 on each axis: gridSize 200 gives -100..99, 40000 tiles. An
            // odd size such as 5 gives -2..1, 16 tiles.
            for (var i = -halfGridSize; i < halfGridSize; i++)
            for (var j = -halfGridSize; j < halfGridSize; j++)
                tileList.Add(new Tile {location = new Point2D(i, j)});

            tiles = tileList.ToArray();
            tileCache = null;
        }

        public bool IsWithinBounds(Point2D point)
        {
            if (!GetTileCache().TryGetValue(point, out var tile)) return false;
            return tile.location.x == point.x && tile.location.y == point.y;
        }

        public Tile[] GetTilesForOccupant(TileOccupant tileOccupant)
        {
            var points = tileOccupant.GetGridPoints();
            return points.Select(g => GetTileCache()[g]).ToArray();
        }

        public TileCollision[] TestCollision(Point2D[] collisionTestPoints, TileOccupant tileOccupant)
        {
            var result = new List<TileCollision>();
            if (collisionTestPoints == null) return result.ToArray();

            foreach (var testPoint in collisionTestPoints)
            {
                // A point with no tile leaves tile null and is reported below as a collision with
                // a null occupant, so points off the grid count as blocked.
                GetTileCache().TryGetValue(testPoint, out var tile);

                if (tile != null && tile.tileOccupant == null)
                {
                    continue;
                }

                // Tiles already held by the same occupant are not collisions, which lets an
                // occupant re-occupy tiles that overlap its current ones.
                if (tile?.tileOccupant != tileOccupant)
                {
                    result.Add(new TileCollision(testPoint.x, testPoint.y, tile?.tileOccupant));
                }
            }

            return result.ToArray();
        }

        public bool OccupyTiles(Point2D[] points, TileOccupant occupant)
        {
            // The collision test comes before the release, so a rejected placement leaves the
            // occupant's old tiles as they were.
            if (TestCollision(points, occupant).Length != 0) return false;
            // No event here: the single invalidation below covers both the release and the new
            // placement.
            ReleaseOccupantWithoutEvent(occupant);
            var tilesToOccupy = new List<Tile>();
            foreach (var point in points)
            {
                if (!GetTileCache().TryGetValue(point, out var tile)) return false;
                tilesToOccupy.Add(tile);
            }

            tilesToOccupy.ForEach(t => t.tileOccupant = occupant);
            Debug.Log("Invalidate grid: occupy");
            OnGridInvalidated?.Invoke();
            return true;
        }

        public void ReleaseOccupant(TileOccupant occupant)
        {
            var removed = ReleaseOccupantWithoutEvent(occupant);
            if (!removed) return;
            Debug.Log("Invalidate grid: release");
            OnGridInvalidated?.Invoke();
        }

        private bool ReleaseOccupantWithoutEvent(TileOccupant occupant)
        {
            var removed = false;
            foreach (var tile in tiles)
                if (tile.tileOccupant == occupant)
                {
                    tile.tileOccupant = null;
                    removed = true;
                }

            return removed;
        }

        public bool IsOccupantPlaced(ITileOccupant occupant)
        {
            return tiles.Any(t => t?.tileOccupant == occupant);
        }

        public bool TryGetTile(Point2D point, out Tile tile)
        {
            return GetTileCache().TryGetValue(point, out tile);
        }

        public ITileOccupant GetOccupant(Point2D point)
        {
            GetTileCache().TryGetValue(point, out var tile);
            return tile?.tileOccupant;
        }

        private Dictionary<Point2D, Tile> GetTileCache()
        {
            if (tileCache != null) return tileCache;
            Debug.Log("Duplicates: " + string.Join(",", tiles.GroupBy(t => t.location)
                .Where(g => g.Count() > 1).Select(g => new {g.Key, Count = g.Count()}).OrderByDescending(x => x.Count)));
            tileCache = tiles.ToDictionary(k => k.location, v => v);
            return tileCache;
        }
    }
}
