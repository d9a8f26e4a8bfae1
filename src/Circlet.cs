/*
 * Draws a textured pie or ring as a UI graphic whose swept angle follows a fill fraction.
 * OnPopulateMesh rebuilds the mesh from the width, thickness, segment count and fill amount
 * whenever the vertices are marked dirty, which both the FillAmount and texture setters do. In pie
 * mode each segment is one triangle to the centre; otherwise it is a quad between an outer and an
 * inner radius. Every segment maps the whole texture through the corner UVs set in Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class Circlet : MaskableGraphic {
    [SerializeField]
    private Texture mTexture;

    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float mFillAmount = 0;

    // This bool controls whether the widget should be treated like a circle pie or arc
    public bool mFill = true;

    // Defines the thickness of the arc
    public int mThickness = 5;

    // Defines how coarse the arc is
    [Range(0, 360)]
    public int mSegments = 360;

    /// <summary>
    /// Scratch buffers reused for every segment; pos holds previous outer, current outer, current
    /// inner (or centre) and previous inner, in that order.
    /// </summary>
    private UIVertex[] uiVertices = new UIVertex[4];
    private Vector2[] uvs = new Vector2[4];
    private Vector2[] pos = new Vector2[4];

    public float FillAmount {
        get {
            return mFillAmount;
        }
        set {
            mFillAmount = value;
            SetVerticesDirty();
        }
    }

    public override Texture mainTexture {
        get {
            // Falls back to the built-in white texture so the graphic still shows its vertex
            // colour when no texture is set.
            return (mTexture == null ? s_WhiteTexture : mTexture);
        }
    }

    public Texture texture {
        get {
            return mTexture;
        }
        set {
            if(mTexture == value) {
                return;
            }

            mTexture = value;
            SetVerticesDirty();
            SetMaterialDirty();
        }
    }

    protected override void Start() {
        uvs[0] = new Vector2(0f, 1f);
        uvs[1] = new Vector2(1f, 1f);
        uvs[2] = new Vector2(1f, 0f);
        uvs[3] = new Vector2(0f, 0f);
    }

    protected override void OnPopulateMesh(VertexHelper vh) {
        // Both radii come from the width and horizontal pivot only, so height plays no part; the
        // inner value is the outer value plus mThickness.
        float outer = -rectTransform.pivot.x * rectTransform.rect.width;
        float inner = -rectTransform.pivot.x * rectTransform.rect.width + mThickness;

        float step = 360f / mSegments;
        // Number of angle stops; the loop emits count - 1 segments. With 360 segments and fill
        // 0.5, count is (int)(361 * 0.5) = 180, giving 179 one-degree segments; fill 1 gives 361
        // stops and a closed ring.
        int count = (int)((mSegments + 1) * mFillAmount);

        vh.Clear();

        float cos, sin;
        cos = outer * Mathf.Cos(0f);
        sin = outer * Mathf.Sin(0f);
        Vector2 prevOuter = new Vector2(cos, sin);
        cos = inner * Mathf.Cos(0f);
        sin = inner * Mathf.Sin(0f);
        Vector2 prevInner = new Vector2(cos, sin);

        for(int i = 0; i < count - 1; i++) {
            var rads = Mathf.Deg2Rad * ((i + 1) * step);
            var cosine = Mathf.Cos(rads);
            var sine = Mathf.Sin(rads);

            pos[0] = prevOuter;
            pos[1] = new Vector2(outer * cosine, outer * sine);
            // Is it a whole circular disk?
            if(mFill) {
                // Both inner points collapse to the centre, so only the triangle below is emitted.
                pos[2] = Vector2.zero;
                pos[3] = Vector2.zero;
            }
            else {
                pos[2] = new Vector2(inner * cosine, inner * sine);
                pos[3] = prevInner;
            }
            
            for(var v = 0; v < 4; v++) {
                uiVertices[v].color = color;
                uiVertices[v].position = pos[v];
                uiVertices[v].uv0 = uvs[v];
            }

            // add vertices to canvas mesh
            int offset = vh.currentVertCount;
            vh.AddVert(uiVertices[0]);
            vh.AddVert(uiVertices[1]);
            vh.AddVert(uiVertices[2]);
            // Indices are offset by the vertex count before this segment so the triangles
            // reference only this segment's vertices.
            vh.AddTriangle(offset + 0, offset + 2, offset + 1);

            if(!mFill) {
                vh.AddVert(uiVertices[3]);
                vh.AddTriangle(offset + 0, offset + 3, offset + 2);
            }

            // store value to previous points
            prevOuter = pos[1];
            prevInner = pos[2];
        }
    }
}
