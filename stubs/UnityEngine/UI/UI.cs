/*
 * Stand-in for the engine's UI package: CanvasScaler and Image keep what is set on them.
 */
namespace UnityEngine.UI
{
    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    public class Image : MonoBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }
}
