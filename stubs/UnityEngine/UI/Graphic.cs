// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic, Image, RawImage, Text, Shadow, VertexHelper (engine not available here): nothing renders.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        protected static Texture2D s_WhiteTexture = new Texture2D(1, 1);

        private Color mColor = Color.white;

        public virtual Color color { get { return mColor; } set { mColor = value; } }
        public virtual bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public virtual Texture mainTexture { get { return s_WhiteTexture; } }
        public virtual Material material { get; set; }

        /// <summary>Would fade the rendered alpha: nothing renders, so it does nothing.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { }
        public virtual void SetVerticesDirty() { }
        public virtual void SetMaterialDirty() { }
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        public enum Origin360 { Bottom, Right, Top, Left }

        private float mFillAmount = 1f;

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public FillMethod fillMethod { get; set; } = FillMethod.Radial360;
        public int fillOrigin { get; set; }
        public bool fillClockwise { get; set; } = true;
        public float fillAmount { get { return mFillAmount; } set { mFillAmount = System.Math.Clamp(value, 0f, 1f); } }
        public override Material material { get { return base.material; } set { base.material = value; } }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public override Texture mainTexture { get { return texture == null ? s_WhiteTexture : texture; } }
    }

    /// <summary>Text with a layout estimated by TextGenerator (14-point font, no wrapping); pixelsPerUnit is 1 as the
    /// canvas scale is 1.</summary>
    public class Text : MaskableGraphic
    {
        private string mText = "";

        public virtual string text { get { return mText; } set { mText = value ?? ""; SetVerticesDirty(); } }
        public TextAnchor alignment { get; set; }
        public float pixelsPerUnit { get { return 1f; } }

        public virtual float preferredWidth { get { int lines; return TextGenerator.Measure(mText, out lines); } }
        public virtual float preferredHeight
        {
            get { int lines; TextGenerator.Measure(mText, out lines); return lines * TextGenerator.LineHeight; }
        }

        /// <summary>The layout of the current text in the current rect, made on each call.</summary>
        public TextGenerator cachedTextGenerator
        {
            get
            {
                var gen = new TextGenerator();
                RectTransform rt = rectTransform;
                Rect r = rt.rect;
                Vector2 pivot = rt.pivot;
                gen.Populate(mText, alignment, -pivot.x * r.width, (1f - pivot.y) * r.height, r.width, r.height);
                return gen;
            }
        }
    }

    /// <summary>A mesh effect: nothing renders, so it is only a component that can be enabled.</summary>
    public class Shadow : UIBehaviour { }

    // Nothing renders: only the vertex count is kept, for the callers that index their triangles by it.
    public class VertexHelper
    {
        public int currentVertCount { get; private set; }
        public void Clear() { currentVertCount = 0; }
        public void AddVert(UIVertex v) { currentVertCount++; }
        public void AddTriangle(int idx0, int idx1, int idx2) { }
    }
}
