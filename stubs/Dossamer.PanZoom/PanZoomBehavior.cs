// Stand-in for the PanZoom asset's camera behaviour (Dossamer.PanZoom.PanZoomBehavior): it only
// counts the UI drags under way, by which the real asset holds the camera still.
using UnityEngine;

namespace Dossamer.PanZoom
{
    public class PanZoomBehavior : MonoBehaviour
    {
        public int UiDragCount { get; private set; }

        public void IncrementDrag()
        {
            UiDragCount++;
        }

        public void DecrementDrag()
        {
            UiDragCount--;
        }
    }
}
