/*
 * Reports UI drag start and end to the scene's PanZoomBehavior, found in Start, as an increment
 * and a decrement, so each begin needs a matching end.
 */
using Dossamer.PanZoom;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Src.UI
{
    public class DragCameraDisabler : MonoBehaviour, IBeginDragHandler, IEndDragHandler
    {
        PanZoomBehavior panCamera;

        protected void Start()
        {
            panCamera = FindObjectOfType<PanZoomBehavior>();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            panCamera.DecrementDrag();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            panCamera.IncrementDrag();
        }
    }
}
