using System;
using Assets.Src.GridLayout;

namespace Assets.Src
{
    /// <summary>
    /// One grid tile and the occupant that holds it, if any.
    /// </summary>
    [Serializable]
    public class Tile
    {
        public Point2D location;
        public ITileOccupant tileOccupant;
    }
}
