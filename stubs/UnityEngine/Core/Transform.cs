// Stand-in for UnityEngine.Transform, RectTransform and RectTransformUtility (engine not available here): the
// hierarchy with local position/rotation/scale and the world values computed through the parents.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World = 0, Self = 1 }

    public class Transform : Component, IEnumerable
    {
        internal Transform mParent;
        internal readonly List<Transform> mChildren = new List<Transform>();
        internal Vector3 mLocalPosition = Vector3.zero;
        internal Quaternion mLocalRotation = Quaternion.identity;
        internal Vector3 mLocalScale = Vector3.one;

        internal Transform() { }

        internal virtual void CopyLocal(Transform src)
        {
            mLocalPosition = src.mLocalPosition;
            mLocalRotation = src.mLocalRotation;
            mLocalScale = src.mLocalScale;
        }

        public Vector3 localPosition { get => mLocalPosition; set => mLocalPosition = value; }
        public Quaternion localRotation { get => mLocalRotation; set => mLocalRotation = value; }
        public Vector3 localScale { get => mLocalScale; set => mLocalScale = value; }
        public Vector3 localEulerAngles { get => mLocalRotation.eulerAngles; set => mLocalRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => (object)mParent == null ? mLocalPosition : mParent.TransformPoint(mLocalPosition);
            set => mLocalPosition = (object)mParent == null ? value : mParent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => (object)mParent == null ? mLocalRotation : mParent.rotation * mLocalRotation;
            set => mLocalRotation = (object)mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value;
        }

        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// lossyScale here is the component-wise product of the local scales up the parent chain,
        /// with rotations ignored; Unity derives it from the world matrix, so the two differ under
        /// a rotated parent with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale => (object)mParent == null ? mLocalScale : Mul(mParent.lossyScale, mLocalScale);
        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value, Vector3.up); }
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;

        static Vector3 Mul(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = mLocalPosition + mLocalRotation * Mul(mLocalScale, position);
            return (object)mParent == null ? p : mParent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = (object)mParent == null ? position : mParent.InverseTransformPoint(position);
            p = Quaternion.Inverse(mLocalRotation) * (p - mLocalPosition);
            return new Vector3(Div(p.x, mLocalScale.x), Div(p.y, mLocalScale.y), Div(p.z, mLocalScale.z));
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d.x != 0f || d.y != 0f || d.z != 0f) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) mLocalRotation = mLocalRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            if (relativeTo == Space.Self) mLocalRotation = mLocalRotation * Quaternion.Euler(eulers);
            else rotation = Quaternion.Euler(eulers) * rotation;
        }

        // ---- Hierarchy ----
        public Transform parent { get => mParent; set => SetParent(value, true); }
        public Transform root => (object)mParent == null ? this : mParent.root;
        /// <summary>
        /// This enumerates a copy of the child list taken when the loop starts, so reparenting or
        /// destroying children inside a foreach neither skips nor repeats any of them; Unity's
        /// enumerator instead reads the live child list by index.
        /// </summary>
        public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, mParent)) return;
            for (Transform t = p; (object)t != null; t = t.mParent)
                if (ReferenceEquals(t, this)) { Debug.LogError("SetParent: a transform can't be its own ancestor"); return; }
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            Vector2 ap = this is RectTransform rt ? rt.anchoredPosition : Vector2.zero;
            bool scene = mGameObject.InScene;
            if ((object)mParent != null) mParent.mChildren.Remove(this);
            else EngineLoop.sRoots.Remove(mGameObject);
            mParent = p;
            if ((object)p != null) p.mChildren.Add(this);
            else
            {
                mGameObject.mSceneRoot = scene;
                if (scene) EngineLoop.sRoots.Add(mGameObject);
            }
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                Vector3 ps = (object)p == null ? Vector3.one : p.lossyScale;
                mLocalScale = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            else if (this is RectTransform r) r.anchoredPosition = ap;
            mGameObject.SyncTree();
        }

        public int GetSiblingIndex()
        {
            return (object)mParent != null ? mParent.mChildren.IndexOf(this) : EngineLoop.sRoots.IndexOf(mGameObject);
        }

        public void SetSiblingIndex(int index)
        {
            if ((object)mParent == null)
            {
                if (!EngineLoop.sRoots.Remove(mGameObject)) return;
                EngineLoop.sRoots.Insert(Mathf.Clamp(index, 0, EngineLoop.sRoots.Count), mGameObject);
                return;
            }
            mParent.mChildren.Remove(this);
            mParent.mChildren.Insert(Mathf.Clamp(index, 0, mParent.mChildren.Count), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        // A child by name, or a path of names "a/b/c". In a placeholder hierarchy the missing children along the path
        // are created (blank, also placeholders).
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.mChildren)
                    if (c.mGameObject.mName == part) { next = c; break; }
                if ((object)next == null)
                {
                    if (!mGameObject.IsPlaceholder) return null;
                    next = new GameObject(part, false).mTransform;
                    next.mParent = t;
                    t.mChildren.Add(next);
                }
                t = next;
            }
            return t;
        }
    }

    // Every GameObject's transform is a RectTransform, so GUI code finds one anywhere. anchoredPosition is the pivot's
    // offset from the anchor reference point in the parent's rect (kept in localPosition x/y); the rect's size is
    // sizeDelta plus the anchors' share of the parent's size.
    public sealed class RectTransform : Transform
    {
        Vector2 mAnchorMin = new Vector2(0.5f, 0.5f), mAnchorMax = new Vector2(0.5f, 0.5f), mPivot = new Vector2(0.5f, 0.5f);
        Vector2 mSizeDelta = new Vector2(100f, 100f);

        internal RectTransform() { }

        internal override void CopyLocal(Transform src)
        {
            base.CopyLocal(src);
            RectTransform r = (RectTransform)src;
            mAnchorMin = r.mAnchorMin; mAnchorMax = r.mAnchorMax; mPivot = r.mPivot; mSizeDelta = r.mSizeDelta;
        }

        Vector2 ParentSize => mParent is RectTransform p ? p.rect.size : Vector2.zero;

        Vector2 AnchorReference
        {
            get
            {
                if (!(mParent is RectTransform p)) return Vector2.zero;
                Rect pr = p.rect;
                return new Vector2(pr.x + pr.width * (mAnchorMin.x + (mAnchorMax.x - mAnchorMin.x) * mPivot.x),
                                   pr.y + pr.height * (mAnchorMin.y + (mAnchorMax.y - mAnchorMin.y) * mPivot.y));
            }
        }

        public Vector2 anchoredPosition
        {
            get { Vector2 a = AnchorReference; return new Vector2(mLocalPosition.x - a.x, mLocalPosition.y - a.y); }
            set { Vector2 a = AnchorReference; mLocalPosition = new Vector3(a.x + value.x, a.y + value.y, mLocalPosition.z); }
        }

        public Vector2 anchorMin { get => mAnchorMin; set { Vector2 ap = anchoredPosition; mAnchorMin = value; anchoredPosition = ap; } }
        public Vector2 anchorMax { get => mAnchorMax; set { Vector2 ap = anchoredPosition; mAnchorMax = value; anchoredPosition = ap; } }
        public Vector2 pivot { get => mPivot; set { Vector2 ap = anchoredPosition; mPivot = value; anchoredPosition = ap; } }
        public Vector2 sizeDelta { get => mSizeDelta; set { Vector2 ap = anchoredPosition; mSizeDelta = value; anchoredPosition = ap; } }

        public Vector2 offsetMin
        {
            get => new Vector2(anchoredPosition.x - mSizeDelta.x * mPivot.x, anchoredPosition.y - mSizeDelta.y * mPivot.y);
            set
            {
                Vector2 d = value - offsetMin;
                Vector2 ap = anchoredPosition;
                mSizeDelta = mSizeDelta - d;
                anchoredPosition = new Vector2(ap.x + d.x * (1f - mPivot.x), ap.y + d.y * (1f - mPivot.y));
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 ps = ParentSize;
                float w = mSizeDelta.x + (mAnchorMax.x - mAnchorMin.x) * ps.x, h = mSizeDelta.y + (mAnchorMax.y - mAnchorMin.y) * ps.y;
                return new Rect(-mPivot.x * w, -mPivot.y * h, w, h);
            }
        }

        // Bottom left, top left, top right, bottom right, in world space.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            Rect r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
        }
    }

    public static class RectTransformUtility
    {
        // Without a camera, screen pixels are world units (an overlay canvas); with one, the screen ray meets the
        // rect's plane.
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 world = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            if (cam != null)
            {
                Ray ray = cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
                Vector3 normal = rect.rotation * Vector3.forward;
                float denom = Vector3.Dot(ray.direction, normal);
                if (Mathf.Abs(denom) < 1e-6f) return false;
                float t = Vector3.Dot(rect.position - ray.origin, normal) / denom;
                if (t < 0f) return false;
                world = ray.GetPoint(t);
            }
            localPoint = rect.InverseTransformPoint(world);
            return true;
        }
    }
}
