// Stand-in for Unity's UI components (UnityEngine.UI): they draw nothing and keep what they are
// given, so that what the screen would show can be read.
namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public float fillAmount = 1;
    }

    public class RawImage : MonoBehaviour
    {
    }

    public struct ColorBlock
    {
        public Color disabledColor;
    }

    public class Button : MonoBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors = new ColorBlock { disabledColor = new Color(0.5f, 0.5f, 0.5f, 0.5f) };
    }
}
