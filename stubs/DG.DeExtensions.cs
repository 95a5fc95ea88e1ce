// Replacement for the DG.DeExtensions helpers that the game calls.
using UnityEngine;

namespace DG.DeExtensions
{
    public static class RectTransformExtensions
    {
        public static void SetAnchoredPosY(this RectTransform rt, float y)
        {
            rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, y);
        }
    }
}
