// Stand-in for the TextMesh Pro text component: it holds the text and its colour.
using UnityEngine;

namespace TMPro
{
    public class TextMeshProUGUI : Behaviour
    {
        public string text;
        public Color color;
    }
}
