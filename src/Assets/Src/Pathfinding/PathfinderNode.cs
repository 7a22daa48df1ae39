/*
 * PathfinderNode is one search state for Pathfinder: a cell, its parent cell, the cost paid to
 * reach it and an estimate of the cost left. Cost is the sum used as the queue priority. Equals
 * and GetHashCode compare only X and Y, so queues and lookups treat two nodes on the same cell as
 * the same node, whatever their cost or parent.
 */
namespace Assets.Src.Pathfinding
{
    public struct PathfinderNode
    {
        public double TraversalCost;
        public uint Heuristic;

        public int X;
        public int Y;

        /// <summary>
        /// These are null for the start node, and that ends the walk back in GetGoalPath.
        /// </summary>
        public int? ParentX;
        public int? ParentY;

        private Point2D? parentLocation;
        private Point2D? location;

        public double Cost
        {
            get => TraversalCost + Heuristic;
        }

        public Point2D Location
        {
            get
            {
                // The point is built on first read and then kept in the field.
                location = location ?? new Point2D(X, Y);
                return location.Value;
            }
        }

        public Point2D? ParentLocation
        {
            get
            {
                if (ParentX == null || ParentY == null) return null;
                parentLocation = parentLocation ?? new Point2D(ParentX.Value, ParentY.Value);
                return parentLocation.Value;
            }
        }

        public override string ToString()
        {
            return $"({X},{Y}) parent:({ParentX},{ParentY}) Cost:{Cost} TraversalCost:{TraversalCost} Heuristic:{Heuristic}";
        }

        public override bool Equals(object obj)
        {
            return obj is PathfinderNode node &&
                   X == node.X &&
                   Y == node.Y;
        }

        public override int GetHashCode()
        {
            int hashCode = 1568492038;
            hashCode = hashCode * -1521134295 + X.GetHashCode();
            hashCode = hashCode * -1521134295 + Y.GetHashCode();
            return hashCode;
        }
    }
}
