/*
 * Shows a sprite circle scaled to the tower's range while the tower is being positioned and hides
 * it once placed, tinting it green when TileCollisions is empty and red otherwise.
 */
using Assets.Src.Towers;
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class RangeIndicator : MonoBehaviour
{
    public Tower tower;
    [Tooltip("What should the scale of the transform be when the range indicator has a radius of 1 unit")]
    public float scaleForOneUnit = 1f;
    public Color greenColor;
    public Color redColor;

    private SpriteRenderer spriteRenderer;

    //Components
    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        // Starts green and hidden until Update sees an unplaced tower.
        spriteRenderer.color = greenColor;
        spriteRenderer.enabled = false;
    }

    //Unity
    private void Update()
    {
        SetRange(tower.towerSpecifications.range);

        if (tower.IsPlaced)
        {
            Hide();
        }
        else
        {
            Show();

            // A null TileCollisions makes this comparison false, so it counts as bad.
            if (tower.TileCollisions?.Length == 0)
            {
                IndicateGoodRange();
            }
            else
            {
                IndicateBadRange();
            }
        }
    }

    private void Hide()
    {
        spriteRenderer.enabled = false;
    }
    private void Show()
    {
        spriteRenderer.enabled = true;
    }
    private void SetRange(float range)
    {
        if (range <= 0f)
            range = 0f;

        // Range 6 with scaleForOneUnit 1 gives a scale of (6, 6, 1); negative ranges collapse to
        // zero.
        transform.localScale = new Vector3(range * scaleForOneUnit, range * scaleForOneUnit, 1);
    }
    private void IndicateBadRange()
    {
        spriteRenderer.color = redColor;
    }
    private void IndicateGoodRange()
    {
        spriteRenderer.color = greenColor;
    }
}
