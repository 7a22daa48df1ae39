namespace Assets.Src.Pathfinding
{
    /// <summary>
    /// The queue serves the lowest number first, so High comes first.
    /// </summary>
    public enum TicketPriority
    {
        High = 0,
        Medium = 1,
        Low = 2
    }
}
