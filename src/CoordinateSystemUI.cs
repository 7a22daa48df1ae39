/*
 * Enables the axis images each frame while the linked tower is not yet placed and disables them
 * once it is.
 */
using Assets.Src.Towers;
using UnityEngine;
using UnityEngine.UI;

public class CoordinateSystemUi : MonoBehaviour
{
    public Tower tower;
    public RawImage[] axises;

    private void Update()
    {
        if (tower.IsPlaced)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    private void Hide()
    {
        foreach (var axis in axises)
        {
            axis.enabled = false;
        }
    }
    private void Show()
    {
        foreach (var axis in axises)
        {
            axis.enabled = true;
        }
    }
}
