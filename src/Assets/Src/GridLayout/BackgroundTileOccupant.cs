/*
 * Stands in for another occupant by keeping the grid point array and traversal cost it reported at
 * construction, and returning those same values afterwards even if the source occupant moves.
 */
namespace Assets.Src.GridLayout
{
    class BackgroundTileOccupant : ITileOccupant
    {
        private Point2D[] gridPoints;
        private uint traversalCost;

        public BackgroundTileOccupant(ITileOccupant currentPlacingTower)
        {
            this.gridPoints = currentPlacingTower.GetGridPoints();
            this.traversalCost = currentPlacingTower.GetTraversalCost();
        }

        public Point2D[] GetGridPoints()
        {
            return gridPoints;
        }

        public uint GetTraversalCost()
        {
            return traversalCost;
        }
    }
}
