/*
 * Returns the tower being dragged from the first TowerUi that has one, or null when no drag is in
 * progress.
 */
using System.Linq;
using UnityEngine;

public class TowerListUi : MonoBehaviour
{
    public TowerUi[] towers;

    public TileOccupant GetCurrentPlacingTower()
    {
        var tower = towers.FirstOrDefault(t => t.CurrentPlacingTower != null);
        if (tower == null) return null;
        return tower.CurrentPlacingTower;
    }
}
