// Stand-in for TextMesh Pro's UI text (TMPro.TextMeshProUGUI): it keeps its text.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
    }
}
