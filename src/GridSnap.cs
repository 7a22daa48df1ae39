using UnityEngine;

/// <summary>
/// Moves the dragged occupant to the grid tile under a world point.
/// </summary>
public class GridSnap : MonoBehaviour
{
    [Tooltip("How far the dragged occupant is set off from the pointer, in tiles")]
    public float snapValue = 1f;

    public void Move(Vector3 position)
    {
        GetComponent<TileOccupant>().MoveTo(new Point2D(position.x, position.y));
    }
}
