// Stand-in for Unity's UnityEngine canvas and layout-support types (engine, not rebuilt): CanvasGroup
// holds what the game sets; RectOffset and DrivenRectTransformTracker serve LayoutGroup.
namespace UnityEngine
{
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    [System.Serializable]
    public class RectOffset
    {
        public int left, right, top, bottom;

        public RectOffset() { }
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
        public int horizontal { get { return left + right; } }
        public int vertical { get { return top + bottom; } }
    }

    [System.Flags]
    public enum DrivenTransformProperties
    {
        None = 0, AnchoredPositionX = 2, AnchoredPositionY = 4, AnchorMinX = 16, AnchorMinY = 32, AnchorMaxX = 64, AnchorMaxY = 128,
        SizeDeltaX = 256, SizeDeltaY = 512, AnchoredPosition = AnchoredPositionX | AnchoredPositionY,
        AnchorMin = AnchorMinX | AnchorMinY, AnchorMax = AnchorMaxX | AnchorMaxY, Anchors = AnchorMin | AnchorMax, SizeDelta = SizeDeltaX | SizeDeltaY
    }

    // Notes which RectTransform properties a layout drives (the editor's lock); nothing reads it here.
    public struct DrivenRectTransformTracker
    {
        public void Add(Object driver, RectTransform rectTransform, DrivenTransformProperties drivenProperties) { }
        public void Clear() { }
    }
}
