/*
 * Shows a named, shared tooltip while the pointer is over this UI element and places it beside the
 * element inside the canvas. Pointer enter asks the tooltip to fill itself from userData, then
 * positions, activates and raises its window; exit or disabling hides it, and Update forwards
 * frame time only while the window is active. Refresh rebuilds and repositions a visible tooltip
 * using the camera saved at enter.
 */
using UnityEngine;
using UnityEngine.EventSystems;

using System.Collections.Generic;

namespace CS {
    public class TooltipTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
        protected Tooltip mTooltip;

        /// <summary>
        /// Saved at enter so Refresh converts positions the same way; cleared when the tooltip
        /// hides.
        /// </summary>
        protected Camera mEnterEventCamera;

        protected string mTooltipName = string.Empty;
        public string tooltipName {
            get {
                return mTooltipName;
            }
            set {
                mTooltipName = value;
                // Setting the name is the only place the tooltip is resolved; the pointer and
                // refresh handlers do nothing until it resolves.
                mTooltip = TooltipManager.Instance.GetTooltip(mTooltipName);
            }
        }

        protected Dictionary<string, object> mUserData = new Dictionary<string, object>();
        public Dictionary<string, object> userData {
            get {
                return mUserData;
            }
        }

        private void OnDisable() {
            HideTooltip();
        }

        private void Update() {
            if(mTooltip == null) {
                return;
            }
            var tooltip = mTooltip.GetTooltip();
            if(tooltip != null && tooltip.activeSelf) {
                mTooltip.Update(Time.deltaTime);
            }
        }

        public void OnPointerEnter(PointerEventData eventData) {
            // A false from OnShow, such as for missing userData entries, leaves the tooltip
            // untouched.
            if(mTooltip == null || !mTooltip.OnShow(this)) {
                return;
            }
            var tooltip = mTooltip.GetTooltip();

            // Position.
            var window = tooltip.transform as RectTransform;
            var canvas = base.gameObject.GetComponentInParent<Canvas>().transform as RectTransform;
            var root = base.transform as RectTransform;

            Vector3[] coners = new Vector3[4];
            window.GetWorldCorners(coners);
            // GetWorldCorners orders corners bottom-left, top-left, top-right, bottom-right, so
            // index 2 minus index 0 gives the window's size.
            float width = Mathf.Abs(coners[2].x - coners[0].x), height = Mathf.Abs(coners[2].y - coners[0].y);

            Vector3[] canvasCorners = new Vector3[4];
            canvas.GetWorldCorners(canvasCorners);

            Vector3[] rootCorners = new Vector3[4];
            root.GetWorldCorners(rootCorners);

            // Aims a tooltip-width left of the element's left edge, switching to its right edge
            // when that would pass the canvas's left edge.
            float x = rootCorners[0].x - width;
            if(x < canvasCorners[0].x) {
                x = rootCorners[3].x;
            }
            float y = rootCorners[1].y + height;
            if(y > canvasCorners[1].y) {
                // The element's bottom edge raised by however much the gap below it falls short of
                // the tooltip height; with height 100, a gap of 40 gives bottom + 60 and a gap of
                // 150 gives the bottom itself.
                y = rootCorners[0].y - (Mathf.Min(Mathf.Abs(rootCorners[0].y - canvasCorners[0].y), height) - height);
            }

            Vector2 position = new Vector2();
            // The world point is used as a screen point; if it cannot be mapped into the canvas
            // rectangle, the window keeps its previous position.
            if(RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas, new Vector2(x, y), eventData.enterEventCamera, out position)) {
                window.localPosition = position;
            }

            mEnterEventCamera = eventData.enterEventCamera;

            // Activate.
            if(!tooltip.activeSelf) {
                tooltip.SetActive(true);
            }
            // Draws the window above its siblings.
            window.SetAsLastSibling();
        }

        public void OnPointerExit(PointerEventData eventData) {
            // A false from OnHide keeps the tooltip visible.
            if(mTooltip == null || !mTooltip.OnHide(this)) {
                return;
            }
            HideTooltip();
        }

        protected void HideTooltip() {
            if(mTooltip == null) {
                return;
            }
            var tooltip = mTooltip.GetTooltip();
            if(tooltip != null && tooltip.activeSelf) {
                tooltip.SetActive(false);
            }
            mEnterEventCamera = null;
        }

        public void Refresh() {
            if(mTooltip == null) {
                return;
            }
            var tooltip = mTooltip.GetTooltip();
            // Only the trigger the tooltip reports as its current owner refreshes it, so this
            // trigger does not move a window another one is showing.
            if(tooltip != null && tooltip.activeSelf && mTooltip.GetTrigger() == this) {
                // The result is ignored; the content is rebuilt from this trigger's current
                // userData.
                mTooltip.OnShow(this);

                var window = tooltip.transform as RectTransform;
                var canvas = base.gameObject.GetComponentInParent<Canvas>().transform as RectTransform;
                var root = base.transform as RectTransform;

                Vector3[] coners = new Vector3[4];
                window.GetWorldCorners(coners);
                float width = Mathf.Abs(coners[2].x - coners[0].x), height = Mathf.Abs(coners[2].y - coners[0].y);

                Vector3[] canvasCorners = new Vector3[4];
                canvas.GetWorldCorners(canvasCorners);

                Vector3[] rootCorners = new Vector3[4];
                root.GetWorldCorners(rootCorners);

                float x = rootCorners[0].x - width;
                if(x < canvasCorners[0].x) {
                    x = rootCorners[3].x;
                }
                float y = rootCorners[1].y + height;
                if(y > canvasCorners[1].y) {
                    y = rootCorners[0].y - (Mathf.Min(Mathf.Abs(rootCorners[0].y - canvasCorners[0].y), height) - height);
                }

                Vector2 position = new Vector2();
                if(RectTransformUtility.ScreenPointToLocalPointInRectangle(canvas, new Vector2(x, y), mEnterEventCamera, out position)) {
                    window.localPosition = position;
                }
            }
        }
    }
}
