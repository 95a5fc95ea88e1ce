// Stand-in for the Colorful camera image effects: behaviours that hold the settings SceneSnapshot
// reads and writes, and render nothing.
using UnityEngine;

namespace Colorful
{
    public class HueSaturationValue : MonoBehaviour
    {
        public float MasterHue, MasterSaturation, MasterValue;
    }

    public class PhotoFilter : MonoBehaviour
    {
        public Color Color;
        public float Density;
    }

    public class HueFocus : MonoBehaviour
    {
        public float Hue, Range, Boost, Amount;
    }

    public class GradientRamp : MonoBehaviour
    {
        public Texture RampTexture;
        public float Amount;
    }
}
