/*
 * While the tower is not placed, colours each tile image by whether the grid reports a collision
 * with the tower at that tile's point, and hides all tiles once the tower is placed; the Grid is
 * found in the scene in Awake.
 */
using System.Linq;
using Assets.Src.GridLayout;
using Assets.Src.Towers;
using UnityEngine;
using UnityEngine.UI;

public class GridUi : MonoBehaviour
{
    public Tower tower;
    public Image[] tiles;
    public Color notOccupiedColor;
    public Color occupiedColor;

    private Grid grid;

    //Components
    private void Awake()
    {
        grid = FindObjectOfType<Grid>();
    }

    //Unity
    private void Update()
    {
        if (tower.IsPlaced)
        {
            Hide();
        }
        else
        {
            Show();

            // Each tile needs a distinct Point2D, since ToDictionary throws on a duplicate key.
            var tilesWithPoint = tiles.ToDictionary(t => new Point2D(t.transform.position));
            var intersectingTiles = grid.TestCollision(tilesWithPoint.Keys.ToArray(), tower);

            foreach (var tileAndPoint in tilesWithPoint)
            {
                // Matches the collision results' X and Y against the key's x and y.
                if (intersectingTiles.Any(c => c.X == tileAndPoint.Key.x && c.Y == tileAndPoint.Key.y))
                {
                    tileAndPoint.Value.color = occupiedColor;
                }
                else
                {
                    tileAndPoint.Value.color = notOccupiedColor;
                }
            }
        }
    }

    private void Show()
    {
        foreach (var tile in tiles)
        {
            tile.enabled = true;
        }
    }

    private void Hide()
    {
        foreach (var tile in tiles)
        {
            tile.enabled = false;
        }
    }
}
