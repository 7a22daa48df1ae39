/*
 * Draws the pathfinder's route for every distinct waypoint list used by the level's waves, using
 * pooled LineRenderer objects. SetLineRenderers gathers the unique waypoint lists and requests a
 * ticket from the TicketMaster. The ticket's work delegate computes the paths, and its result
 * callback replaces the drawn lines. A redraw happens whenever the pathfinder raises
 * OnPathsInvalidated. When onlyWhenActivelyPlacingTowers is set, Update also redraws each time the
 * tower being placed covers different tiles, treating that tower as an extra occupant.
 */
using Assets.Src.Towers;
using Assets.Src.Mobs;
using Assets.Src.Pathfinding;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Src.GridLayout
{
    public class WaypointPathRenderer : MonoBehaviour
    {
        public GameObject linePrefab;
        /// <summary>
        /// Added to every path point, so with the default the line sits half a unit right of and
        /// above the tile coordinates, and 13 units lower in z than this object.
        /// </summary>
        public Vector3 lineOffset = new Vector3(0.5f, 0.5f, -13);
        public TowerListUi towerListUi;
        /// <summary>
        /// When set, Awake draws nothing, and Update follows the tower being placed, clearing the
        /// lines while no tower is being placed.
        /// </summary>
        public bool onlyWhenActivelyPlacingTowers;

        private List<LineWrapper> lines = new List<LineWrapper>();
        private TicketMaster ticketMaster;
        private LevelSpawner levelSpawner;
        private Pathfinder pathfinder;
        private Grid grid;
        /// <summary>
        /// Sorted grid points of the tower last drawn for, so that Update redraws only when they
        /// change.
        /// </summary>
        private Point2D[] currentGridPoints;
        private Ticket waypointPathsTicket;

        private void Awake()
        {
            this.ticketMaster = UnityEngine.Object.FindObjectOfType<TicketMaster>();
            this.levelSpawner = FindObjectOfType<LevelSpawner>();
            this.pathfinder = FindObjectOfType<Pathfinder>();
            this.grid = FindObjectOfType<Grid>();

            // Redraw all when pathfinder updates
            pathfinder.OnPathsInvalidated += SetLineRenderers;
            // Redraw all paths, when not in active placing mode
            if (!onlyWhenActivelyPlacingTowers)
            {
                SetLineRenderers(invalidatedPaths: null);
            }

            PoolManager.CreatePool(linePrefab, 3);
        }

        private void OnDestroy()
        {
            pathfinder.OnPathsInvalidated -= SetLineRenderers;
        }

        private void Update()
        {
            if (!this.onlyWhenActivelyPlacingTowers)
                return;

            // handle "live updates" when placing a tower
            var currentPlacingTower = towerListUi?.GetCurrentPlacingTower();
            if (currentPlacingTower == null)
            {
                ClearRenderers();
                // Forgotten, so the next tower placed over the same tiles draws again.
                currentGridPoints = null;
                return;
            }

            // The points are sorted so this snapshot can be compared with the previous one by
            // SequenceEqual, and a tower resting on the same tiles causes no redraw.
            var newGridPoints = currentPlacingTower.GetGridPoints().OrderBy(g => g.Magnitude).ToArray();
            if (currentGridPoints == null || !newGridPoints.SequenceEqual(currentGridPoints))
            {
                Debug.Log("Redraw line renderers");

                SetLineRenderers(invalidatedPaths: null, currentPlacingTower);

                currentGridPoints = newGridPoints;
            }
        }

        /// <summary>
        /// Set the line renderers for (all or some) given paths
        /// </summary>
        private void SetLineRenderers(IReadOnlyList<IReadOnlyList<Point2D>> invalidatedPaths)
        {
            SetLineRenderers(invalidatedPaths, null);
        }

        /// <summary>
        /// Set the line renderers for (all or some) given paths
        /// </summary>
        private void SetLineRenderers(IReadOnlyList<IReadOnlyList<Point2D>> invalidatedPaths, ITileOccupant currentPlacingTower = null)
        {
            var uniqueWaypointLists = GetUniqueWaypointLists();

            float zPosition = this.transform.position.z;

            // The copy freezes the placing tower's grid points and cost as they are now, so the
            // path request uses them even if the tower moves before the delegate runs.
            BackgroundTileOccupant backgroundTileOccupant = null;
            if (currentPlacingTower != null)
            {
                backgroundTileOccupant = new BackgroundTileOccupant(currentPlacingTower);
            }

            Debug.Log("Get ticket");
            // The previous request's ticket is returned before the field is overwritten by the new
            // one.
            this.ticketMaster.ReturnTicket(this.waypointPathsTicket);
            this.waypointPathsTicket = this.ticketMaster.GetTicket(new TicketRequest(this.GetInstanceID(), TicketPriority.Medium, result =>
            {
                Debug.Log("Ticket response");
                CreateWaypointRenderers(result as List<List<List<Vector3>>>);
            }, () =>
            {
                Debug.Log("Ticket request processing");
                return this.GetAllWaypointPaths(backgroundTileOccupant, uniqueWaypointLists, zPosition);
            }));
        }

        private void CreateWaypointRenderers(List<List<List<Vector3>>> waypointPaths)
        {
            Debug.Log("Create waypoint renderers");
            // Existing lines go back to the pool first, so each response fully replaces what is
            // drawn.
            this.ClearRenderers();
            
            foreach (var paths in waypointPaths)
            {
                var lineWrappers = CreateWaypointRenderers(paths, linePrefab);
                lineWrappers.ToList().ForEach(w => lines.Add(w));
            }
        }

        /// <summary>
        /// One entry per unique waypoint list, each holding one point list per consecutive waypoint
        /// pair. Lists that yield no segment are dropped, so the indices can differ from those of
        /// uniqueWaypointLists.
        /// </summary>
        private List<List<List<Vector3>>> GetAllWaypointPaths(ITileOccupant currentPlacingTower, List<List<Point2D>> uniqueWaypointLists, float zPosition)
        {
            var waypointPaths = new List<List<List<Vector3>>>();
            for (int i = 0; i < uniqueWaypointLists.Count; i++)
            {
                var paths = GetPaths(waypoints: uniqueWaypointLists[i].ToArray(), zPosition, currentPlacingTower);

                if (paths?.Count > 0)
                {
                    waypointPaths.Add(paths);
                }
            }

            return waypointPaths;
        }

        private List<List<Point2D>> GetUniqueWaypointLists()
        {
            // Each wave contributes its own waypoints, or defaultWaypoints when it has none. Only
            // the Transforms' x and y are kept.
            var waypointLists = this.levelSpawner.rounds
                .SelectMany(r => r.waves.Select(w => w.waypoints == null || w.waypoints.Length == 0 ? levelSpawner.defaultWaypoints : w.waypoints))
                .Select(w => w.Select(t => new Point2D(t.position.x, t.position.y)))
                .ToList();

            // Example: three waves without waypoints all map to defaultWaypoints and produce a
            // single entry.
            var uniqueWaypointLists = new List<List<Point2D>>();
            foreach (var path in waypointLists)
            {
                // Check if any mob has a waypoint list the same as the current one in the loop - if so skip
                if (uniqueWaypointLists.Any(p => p.SequenceEqual(path)))
                    continue;

                uniqueWaypointLists.Add(path.ToList());
            }

            return uniqueWaypointLists;
        }

        private List<LineWrapper> CreateWaypointRenderers(List<List<Vector3>> paths, GameObject waypointRendererPrefab)
        {
            var wrappers = new List<LineWrapper>();
            foreach (var renderPath in paths)
            {
                var waypointRenderer = PoolManager.GetObject(waypointRendererPrefab);
                var lineRenderer = waypointRenderer.GetComponent<LineRenderer>();

                wrappers.Add(new LineWrapper(waypointRenderer, lineRenderer));

                lineRenderer.positionCount = renderPath.Count;
                lineRenderer.SetPositions(renderPath.ToArray());
            }

            return wrappers;
        }

        /// <summary>
        /// Returns a path between every start and end point given by the waypoint array
        /// </summary>
        /// <param name="waypoints">Array of waypoint grid positions</param>
        /// <param name="additionalTileOccupant">A tile occupant that should be taken into account</param>
        /// <returns>List of paths between every pair of consecutive waypoints, with points filled in between the tiles</returns>
        private List<List<Vector3>> GetPaths(Point2D[] waypoints, float zPosition, ITileOccupant additionalTileOccupant = null)
        {
            var paths = new List<List<Vector3>>();

            // n waypoints give up to n - 1 segments, and fewer than two give an empty list. A
            // segment whose endpoint has no tile on the grid is skipped.
            for (var i = 0; i < waypoints.Length - 1; i++)
            {
                var startPoint = waypoints[i];
                var endPoint = waypoints[i + 1];
                var path = this.GetPath(startPoint, endPoint, zPosition, additionalTileOccupant);
                if (path == null)
                    continue;
                paths.Add(path);
            }

            return paths;
        }

        private List<Vector3> GetPath(Point2D waypointStart, Point2D waypointEnd, float zPosition, ITileOccupant additionalTileOccupant = null)
        {
            if (!this.grid.TryGetTile(waypointStart, out Tile startTile))
            {
                return null;
            }

            if (!this.grid.TryGetTile(waypointEnd, out Tile endTile))
            {
                return null;
            }

            // The extra occupant is passed in so the drawn route accounts for the tower being
            // placed.
            var points = this.pathfinder.GetPath(startTile, endTile, additionalTileOccupant);

            var vectorPath = points.Select(p => new Vector3(p.x, p.y, zPosition) + lineOffset).ToList();

            this.FillBetweenPoints(vectorPath, 10);

            return vectorPath;
        }

        /// <summary>
        /// Walks backwards so that inserting after index i doesn't shift the pairs still to visit.
        /// With 10, each pair A to B gets eight points, at A + k(B - A)/10 for k = 1..8, inserted
        /// after A, so the last gap before B spans two steps.
        /// </summary>
        private void FillBetweenPoints(List<Vector3> path, int pointsBetweenPointsInclusive)
        {
            for (int i = path.Count - 1; i >= 1; i--)
            {
                var start = path[i - 1];
                var end = path[i];

                var diff = end - start;
                var jump = diff / pointsBetweenPointsInclusive;

                for (int j = 1; j < pointsBetweenPointsInclusive - 1; j++)
                {
                    var point = start + jump * j;
                    path.Insert(i + j - 1, point);
                }
            }
        }

        private void ClearRenderers()
        {
            // Iterates over a copy, returns each GameObject to PoolManager's queue, then empties
            // the list.
            this.lines.ToList().ForEach(l => PoolManager.Instance.ReturnObjectToQueue(l.WaypointRenderer));
            this.lines.Clear();
        }
    }

    /// <summary>
    /// Keeps each pooled GameObject together with its LineRenderer, so that ClearRenderers can
    /// return the GameObject to the pool.
    /// </summary>
    class LineWrapper
    {
        public LineWrapper(GameObject waypointRenderer, LineRenderer lineRenderer)
        {
            this.WaypointRenderer = waypointRenderer;
            this.LineRenderer = lineRenderer;
        }

        public GameObject WaypointRenderer { get; }
        public LineRenderer LineRenderer { get; }
    }
}
