/*
 * Moves a pooled object along waypoints, walking grid-point paths that the pathfinder produces
 * between consecutive waypoints. FollowWaypoints places it at the first waypoint and requests a
 * path. GetPath queues the search as a TicketMaster ticket, and SetNewPath stores the resulting
 * stack when it completes. Each Update pops the next point once the previous one is reached,
 * accelerates toward it, and damages a destroyable occupant on the upcoming point. Re-pathing also
 * runs on the pathfinder's OnPathsInvalidated, subscribed on reactivation and removed in Finish.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Src.Extensions;
using Assets.Src.GridLayout;
using Assets.Src.Pathfinding;
using UnityEngine;

namespace Assets.Src.Mobs
{
    public class PathFollower : PoolObject
    {
        public float movementSpeed = 3.0f;
        public float acceleration = 2.0f;
        public float pathMaxOffsetX = 0.2f;
        public float pathMaxOffsetY = 0.2f;
        private int waypointIndex = 0;
        /// <summary>
        /// Drawn once in FollowWaypoints within ±pathMaxOffset and added to every target position.
        /// </summary>
        private float pathMaxOffsetXCalc = 0f;
        private float pathMaxOffsetYCalc = 0f;
        private Transform[] waypoints;
        private float currentMovementSpeed;
        private Grid grid;
        private Pathfinder pathfinder;
        /// <summary>
        /// Remaining grid points with the next on top; null until the first path arrives.
        /// </summary>
        private Stack<Point2D> path;
        /// <summary>
        /// The point being walked to; null means a point must be popped or a path is still pending.
        /// </summary>
        private Point2D? currentPathPoint;
        private Vector3 currentTargetLocation;
        /// <summary>
        /// The tile the current path started from; its occupant is never chosen as an attack
        /// target.
        /// </summary>
        private Tile allowedPassThrough;
        private TicketMaster ticketMaster;
        /// <summary>
        /// Non-null while a pathfinding request is outstanding; attacks pause during that time.
        /// </summary>
        private Ticket pathfindingTicket;
        private TileOccupant currentAttackTarget;

        public int DistanceToTarget => path?.Count ?? int.MaxValue;

        protected virtual void GoalReached()
        {
            Finish();
        }

        /// <summary>
        /// Unsubscribes before returning to the pool, pairing with the subscription in
        /// InitializePathFollower.
        /// </summary>
        public new void Finish()
        {
            pathfinder.OnPathsInvalidated -= GetPath;
            base.Finish();
        }

        public void Awake()
        {
            grid = FindObjectOfType<Grid>();
            pathfinder = FindObjectOfType<Pathfinder>();
            ticketMaster = FindObjectOfType<TicketMaster>();
            OnReactivated += InitializePathFollower;
        }

        public void Update()
        {
            if (currentPathPoint == null)
            {
                // With no current point, one is popped; if the path is empty or pending, the
                // follower stands still this frame.
                if (GetNextTargetLocation() == null) return;
            }

            var reachedTarget = DidReachPathPoint(currentTargetLocation, transform.position);
            if (reachedTarget)
            {
                if (path.Count == 0)
                {
                    waypointIndex++;
                    if (waypointIndex >= waypoints.Length)
                    {
                        GoalReached();
                        return;
                    }

                    // Asks for the next leg from the waypoint just reached; SetNewPath takes it.
                    GetPath(null);
                    // Cleared after GetPath, which read it as the starting point; Update idles
                    // until the new leg arrives.
                    currentPathPoint = null;
                    return;
                }
                else
                {
                    GetNextTargetLocation();
                }
            }

            var attackTarget = GetAttackTarget();
            // When last frame's target is gone, the next point is popped so the follower moves
            // onto the freed point.
            SkipStepIfTargetDied(attackTarget);
            currentAttackTarget = attackTarget;
            if (pathfindingTicket == null && currentAttackTarget != null)
            {
                UpdateAttackBehaviour(currentAttackTarget);
                // Aims 0.35 units from the current point toward the target: with the target one
                // unit right, the aim sits 0.35 right of the point.
                var offset = (currentAttackTarget.transform.position - currentTargetLocation).normalized;
                var target = offset * 0.35f + currentTargetLocation;
                MoveTowards(target);
            }
            else MoveTowards(currentTargetLocation);
        }

        private void SkipStepIfTargetDied(TileOccupant newAttackTarget)
        {
            if (currentAttackTarget != null && newAttackTarget == null)
            {
                GetNextTargetLocation();
            }
        }

        private void MoveTowards(Vector3 target)
        {
            // Speed rises by acceleration per second, capped at movementSpeed; with 2 and 3 it
            // reaches full speed after 1.5 seconds.
            currentMovementSpeed = Mathf.Clamp(currentMovementSpeed + Time.deltaTime * acceleration, 0, movementSpeed);
            transform.position = Vector3.MoveTowards(transform.position, target,
                currentMovementSpeed * Time.deltaTime);
        }

        public virtual void UpdateAttackBehaviour(TileOccupant attackTarget)
        {
            attackTarget.TakeDamage(1f * Time.deltaTime);
        }

        public void FollowWaypoints(Transform[] waypoints)
        {
            this.waypoints = waypoints;
            pathMaxOffsetXCalc = Random.Range(-pathMaxOffsetX, pathMaxOffsetX);
            pathMaxOffsetYCalc = Random.Range(-pathMaxOffsetY, pathMaxOffsetY);
            transform.position = new Vector3(waypoints[0].position.x, waypoints[0].position.y);
            waypointIndex = 1;
            GetPath(null);
        }

        private Point2D? GetNextTargetLocation()
        {
            if (path == null || path.Count <= 0) return null;
            currentPathPoint = path.Pop();
            currentTargetLocation = new Vector3(currentPathPoint.Value.x + pathMaxOffsetXCalc,
                currentPathPoint.Value.y + pathMaxOffsetYCalc, 1);
            return currentPathPoint;
        }

        private void InitializePathFollower()
        {
            waypointIndex = 0;
            path = null;
            currentPathPoint = null;
            pathfinder.OnPathsInvalidated += GetPath;
        }

        private TileOccupant GetAttackTarget()
        {
            if (path.Count == 0) return null;
            // The attack candidate is the point after the current one, now on top of the stack.
            var attackPoint = path.Peek();
            var attackOccupant = grid.GetOccupant(attackPoint);
            if (attackOccupant == null) return null;
            if (attackOccupant == allowedPassThrough?.tileOccupant) return null;

            var tileOccupant = attackOccupant as TileOccupant;
            if (tileOccupant != null && tileOccupant.Destroyable)
                return tileOccupant;

            return null;
        }

        private bool DidReachPathPoint(Vector3 target, Vector3 position)
        {
            // Vector3.MoveTowards returns the target exactly once it is within one step, so this
            // check becomes true on arrival.
            return Mathf.Approximately(position.x, target.x) && Mathf.Approximately(position.y, target.y);
        }

        private void GetPath(IReadOnlyList<IReadOnlyList<Point2D>> invalidatedPaths)
        {
            if (waypoints == null || waypointIndex >= waypoints.Length) return;
            // Starts from the point being walked to, or else from the rounded position: (2.6, 1.4)
            // becomes (3, 1).
            var startingPoint = currentPathPoint ??
                                new Point2D((int)Mathf.Round(transform.position.x),
                                    (int)Mathf.Round(transform.position.y));
            if (!grid.TryGetTile(startingPoint, out var startTile))
            {
                Debug.LogWarning("Could not get starting point for PathFollower " + name);
                return;
            }

            if (waypointIndex >= waypoints.Length)
            {
                Debug.LogWarning(
                    $"Waypoint index {waypointIndex} invalid for list with {waypoints.Length} waypoints");
                return;
            }

            // Waypoint positions are truncated by the int cast rather than rounded, so 2.6 becomes
            // 2.
            if (!grid.TryGetTile(
                    new Point2D((int) waypoints[waypointIndex - 1].position.x,
                        (int) waypoints[waypointIndex - 1].position.y), out var startWaypointTile))
            {
                Debug.LogWarning("Could not get ending point for PathFollower " + name);
                return;
            }

            if (!grid.TryGetTile(
                new Point2D((int) waypoints[waypointIndex].position.x, (int) waypoints[waypointIndex].position.y),
                out var endTile))
            {
                Debug.LogWarning("Could not get ending point for PathFollower " + name);
                return;
            }

            ticketMaster.ReturnTicket(pathfindingTicket);
            // Priority comes from GetPathfindingPriority: high when the next point is blocked or
            // the path is nearly used up.
            pathfindingTicket = ticketMaster.GetTicket(new TicketRequest
            {
                id = GetInstanceID(),
                ticketPriority = GetPathfindingPriority(),
                processingRequest = () =>
                {
                    // Plans the whole waypoint-to-waypoint leg and keeps the part from the
                    // starting point on, if the leg passes through it; otherwise plans from the
                    // starting tile directly.
                    var result = pathfinder.GetPath(startWaypointTile, endTile);
                    var index = result.FindIndex(p => p == startingPoint);
                    if (index != -1)
                    {
                        // Each Stack constructor reverses enumeration order, so the double wrap
                        // restores it: points A, B, C from Skip pop as A, then B, then C.
                        var fullResult = new Stack<Point2D>(new Stack<Point2D>(result.Skip(index)));
                        return fullResult;
                    }

                    return pathfinder.GetPath(startTile, endTile);
                },
                listener = result => SetNewPath(result as Stack<Point2D>, startTile)
            });
        }

        private void SetNewPath(Stack<Point2D> path, Tile startTile)
        {
            pathfindingTicket = null;
            if (currentPathPoint != null)
            {
                // If the current point reappears within the three free points after the top, the
                // points before it are popped: for top X, then A, then current C, X and A are
                // removed.
                RemoveBacktrackingSteps(path, currentPathPoint.Value);
            }

            this.path = path;
            allowedPassThrough = startTile;
            // Cleared so Update pops the first point of the new path on its next frame.
            currentPathPoint = null;
        }

        private void RemoveBacktrackingSteps(Stack<Point2D> path, Point2D currentPathPoint)
        {
            if (path?.Count > 1)
            {
                var count = 0;
                var foundPoint = false;
                foreach (var point in path.Skip(1).Take(3))
                {
                    if (!grid.TryGetTile(point, out var tile))
                    {
                        break;
                    }

                    if (tile.tileOccupant != null)
                    {
                        break;
                    }

                    count++;
                    if (currentPathPoint == point)
                    {
                        foundPoint = true;
                        break;
                    }
                }

                if (!foundPoint) return;
                for (var i = 0; i < count; i++)
                {
                    path.Pop();
                }
            }
        }

        private TicketPriority GetPathfindingPriority()
        {
            // A missing or nearly finished path, or an occupied next point, gets high priority; a
            // clear next point can wait.
            if (path == null || path.Count <= 1) return TicketPriority.High;
            var nextPoint = path.Peek();
            if (!grid.TryGetTile(nextPoint, out var tile))
            {
                return TicketPriority.High;
            }

            if (tile.tileOccupant != null) return TicketPriority.High;
            return TicketPriority.Low;
        }
    }
}
