// Stand-in for UnityEngine.Canvas, CanvasGroup, TextAnchor, UIVertex, UICharInfo, UILineInfo (engine not available here).
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        /// <summary>Always 1 here: canvas units are screen pixels.</summary>
        public float scaleFactor { get; set; } = 1f;
        public Camera worldCamera { get; set; }
    }

    /// <summary>An enabled group turns off, for everything under it, being hit by the pointer (blocksRaycasts) and
    /// interaction with Selectables (interactable). Alpha is kept only.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;
    }

    public struct UICharInfo
    {
        public Vector2 cursorPos;
        public float charWidth;
    }

    public struct UILineInfo
    {
        public int startCharIdx;
        public int height;
        public float topY;
    }
}
