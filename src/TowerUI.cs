/*
 * Implements drag-to-buy for one tower type: starting a drag takes a tower instance from the pool,
 * dragging moves it through its GridSnap under the mouse, and ending the drag tries to lock it in
 * place, charging the price only when placement succeeds. Any failure hands the instance back to
 * the pool. Update enables the button and tints the icon by affordability, and the base class
 * reports drag start and end to the pan camera.
 */
using Assets.Src.GridLayout;
using Assets.Src.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TowerUi : DragCameraDisabler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
    public ScriptableTower tower;
    public TextMeshProUGUI price;
    public Image icon;
    public TileOccupant CurrentPlacingTower { get { return currentDraggingTileOccupant; } }
    public TileOccupant towerPrefab;

    public Button towerButton;

    private TileOccupant currentDraggingTileOccupant;
    private GameObject currentDraggingObject; 
    private GridSnap currentGridSnap;
    private PlayerCurrency playerCurrency;
    private Color iconStartColor;
    void Start()
    {
        // Runs the base pan camera lookup, which this Start hides.
        base.Start();
        playerCurrency = FindObjectOfType<PlayerCurrency>();
        price.text = tower.price.ToString();
        icon.sprite = tower.SpriteUi;

        iconStartColor = icon.color;
    }
    public void OnDrag(PointerEventData eventData)
    {
        var result = Camera.main.ScreenToWorldPoint(Input.mousePosition);

        // With snapValue 0.5 the mouse point shifts by (-0.5, +0.5); without a GridSnap there is
        // no shift and Move is skipped.
        result += new Vector3(0 - (currentGridSnap?.snapValue ?? 0), currentGridSnap?.snapValue ?? 0);

        currentGridSnap?.Move(result);
    }

    // Update is called once per frame
    void Update()
    {
        towerButton.interactable = playerCurrency.CanAfford(tower.price);

        if (playerCurrency.CanAfford(tower.price))
        {
            icon.color = iconStartColor;
        }
        else
        {
            icon.color = towerButton.colors.disabledColor;
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        //disable button if you cant afford it OR the button is disabled (race conditions with groups)
        if (!towerButton.interactable || !towerButton.enabled) return;
        base.OnBeginDrag(eventData);

        currentDraggingObject = PoolManager.GetObject(towerPrefab.gameObject);
        currentGridSnap = currentDraggingObject.GetComponent<GridSnap>();
        currentDraggingTileOccupant = currentDraggingObject.GetComponent<TileOccupant>();
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Null when OnBeginDrag returned early, which also keeps the pan camera's drag calls
        // paired because neither base call runs.
        if (currentDraggingTileOccupant == null) return;
        base.OnEndDrag(eventData);

        //if within grid and not null and not colliding with non null -> PLACE
        PlaceTower(currentDraggingTileOccupant);

        // Clearing these makes CurrentPlacingTower null, so TowerListUi stops reporting this
        // tower.
        currentDraggingObject = null;
        currentGridSnap = null;
        currentDraggingTileOccupant = null;
    }

    private void PlaceTower(TileOccupant tileOccupant)
    {
        // Checked again at the drop, since currency can change during the drag.
        if (!playerCurrency.CanAfford(tower.price))
        {
            tileOccupant.Finish();
            return;
        }

        var canBePlaced = tileOccupant.LockInPlace();
        if (!canBePlaced)
        {
            tileOccupant.Finish();
            return;
        }

        playerCurrency.DoSpend(tower.price);
    }
}
