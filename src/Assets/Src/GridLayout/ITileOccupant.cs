namespace Assets.Src.GridLayout
{
    public interface ITileOccupant
    {
        Point2D[] GetGridPoints();

        /// <summary>
        /// The extra path cost of stepping onto one of the occupant's tiles.
        /// </summary>
        uint GetTraversalCost();
    }
}
