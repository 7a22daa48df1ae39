namespace Assets.Src.GridLayout
{
    /// <summary>
    /// A tested point that is off the grid (no occupant) or held by another occupant.
    /// </summary>
    public class TileCollision
    {
        public TileCollision(int x, int y, ITileOccupant occupant)
        {
            X = x;
            Y = y;
            Occupant = occupant;
        }

        public int X { get; }
        public int Y { get; }
        public ITileOccupant Occupant { get; }
    }
}
