// Stand-in for UnityEngine.EventSystems.EventSystem (engine not available here), plus a dispatcher standing in for the mouse.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The component, and (stand-in only) static methods through which the player program and tests act as the mouse:
    /// they deliver pointer events to an object as Unity's mouse input module does for a pointer over it, left button
    /// (pointerId -1) unless a press names another (right -2, middle -3), position Input.mousePosition, event cameras
    /// the worldCamera of the outermost Canvas above it.
    /// An object is hit only if it is active in the hierarchy and no enabled CanvasGroup above it has blocksRaycasts
    /// off. A GameObject handles an event if it has an enabled component (on an active object) implementing the
    /// handler; all such components on it get the event, and an exception thrown by one is logged.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }

        protected override void OnEnable() { current = this; }
        protected override void OnDisable() { if (current == this) current = null; }

        private static GameObject sEnter, sPress, sDrag;
        private static bool sDragging, sEligibleForClick;
        private static PointerEventData.InputButton sButton;

        /// <summary>Pointer onto target, press, release: enter, down, up, click. True if a click was delivered.</summary>
        public static bool Click(GameObject target)
        {
            if (!PointerEnter(target)) return false;
            PointerDown(target);
            return PointerUp(target);
        }

        /// <summary>Pointer moves onto target: exit to the objects it leaves, enter to target and its parents up to
        /// the first object it was already over. False if target isn't hit (the pointer is then over nothing).</summary>
        public static bool PointerEnter(GameObject target)
        {
            bool hit = IsHit(target);
            MoveTo(hit ? target : null, NewData(target));
            return hit;
        }

        /// <summary>Press (of the button) on target: down to the first object from target up that handles it; that object,
        /// or else the first click handler from target up (in a placeholder: else the first pointer-up handler), is
        /// pressed and gets the release. Returns the pressed object.</summary>
        public static GameObject PointerDown(GameObject target, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
        {
            if (!IsHit(target)) return null;
            sButton = button;
            PointerEventData data = NewData(target);
            sPress = ExecuteHierarchy<IPointerDownHandler>(target, data, (h, d) => h.OnPointerDown(d));
            if (sPress == null) sPress = GetHandler<IPointerClickHandler>(target);
            // A placeholder lacks the Selectable its prefab would give an icon that takes pointer-up only.
            if (sPress == null && target.IsPlaceholder) sPress = GetHandler<IPointerUpHandler>(target);
            sEligibleForClick = true;
            sDrag = GetHandler<IDragHandler>(target);
            sDragging = false;
            return sPress;
        }

        /// <summary>Release over target: up to the pressed object; then click on it if it is the first click handler
        /// from target up (and no drag moved it off), else, after a drag, drop to the first drop handler from target
        /// up; then end drag. True if a click was delivered.</summary>
        public static bool PointerUp(GameObject target)
        {
            GameObject over = IsHit(target) ? target : null, press = sPress, drag = sDragging ? sDrag : null;
            PointerEventData data = NewData(target);
            bool clicked = false;
            sPress = sDrag = null;
            sDragging = false;
            Execute<IPointerUpHandler>(press, data, (h, d) => h.OnPointerUp(d));
            if (press != null && over != null && sEligibleForClick && press == GetHandler<IPointerClickHandler>(over))
                clicked = Execute<IPointerClickHandler>(press, data, (h, d) => h.OnPointerClick(d));
            else if (drag != null && over != null)
                ExecuteHierarchy<IDropHandler>(over, data, (h, d) => h.OnDrop(d));
            Execute<IEndDragHandler>(drag, data, (h, d) => h.OnEndDrag(d));
            sButton = PointerEventData.InputButton.Left;
            return clicked;
        }

        /// <summary>Pointer, held down, moves onto target: enter/exit, then for the first drag handler from the press
        /// point up: begin drag (the first time; the pressed object, if another, gets up and can no longer be
        /// clicked), then drag.</summary>
        public static void DragOver(GameObject target)
        {
            PointerEnter(target);
            if (sDrag == null) return;
            PointerEventData data = NewData(target);
            if (!sDragging) Execute<IBeginDragHandler>(sDrag, data, (h, d) => h.OnBeginDrag(d));
            sDragging = true;
            if (sPress != sDrag)
            {
                Execute<IPointerUpHandler>(sPress, data, (h, d) => h.OnPointerUp(d));
                sPress = null;
                sEligibleForClick = false;
            }
            Execute<IDragHandler>(sDrag, data, (h, d) => h.OnDrag(d));
        }

        /// <summary>Drag from one object to another: PointerEnter(from), PointerDown(from), DragOver(from),
        /// DragOver(to), PointerUp(to) — begin drag, drag, drag, drop on to, end drag. False if from isn't hit.</summary>
        public static bool Drag(GameObject from, GameObject to)
        {
            if (!PointerEnter(from)) return false;
            PointerDown(from);
            DragOver(from);
            DragOver(to);
            PointerUp(to);
            return true;
        }

        /// <summary>Hit by a pointer: active in the hierarchy, and no enabled CanvasGroup above it lets rays through.</summary>
        public static bool IsHit(GameObject target)
        {
            return target != null && target.activeInHierarchy && GroupsAllow(target, g => g.blocksRaycasts);
        }

        internal static bool GroupsAllow(GameObject go, Func<CanvasGroup, bool> allows)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                foreach (CanvasGroup g in Live<CanvasGroup>(t.gameObject))
                    if (!allows(g)) return false;
            return true;
        }

        /// <summary>The components of go that are T and enabled on an active object (other components count as enabled).</summary>
        internal static List<T> Live<T>(GameObject go) where T : class
        {
            var list = new List<T>();
            foreach (Component c in go.GetComponents<Component>())
                if (c is T h && (!(c is Behaviour b) || b.isActiveAndEnabled)) list.Add(h);
            return list;
        }

        private static PointerEventData NewData(GameObject target)
        {
            Canvas root = null;
            if (target != null)
                for (Transform t = target.transform; t != null; t = t.parent)
                    foreach (Canvas c in Live<Canvas>(t.gameObject)) root = c;
            Camera cam = root != null ? root.worldCamera : null;
            return new PointerEventData(current)
            {
                button = sButton, pointerId = -1 - (int)sButton, position = Input.mousePosition,
                enterEventCamera = cam, pressEventCamera = cam
            };
        }

        private static void MoveTo(GameObject target, PointerEventData data)
        {
            GameObject old = sEnter;
            if (target != null && old == target) return;
            Transform common = null;
            if (old != null && target != null)
                for (Transform a = old.transform; a != null && common == null; a = a.parent)
                    for (Transform b = target.transform; b != null; b = b.parent)
                        if (a == b) { common = a; break; }
            if (old != null)
                for (Transform t = old.transform; t != null && t != common; t = t.parent)
                    Execute<IPointerExitHandler>(t.gameObject, data, (h, d) => h.OnPointerExit(d));
            sEnter = target;
            if (target != null)
                for (Transform t = target.transform; t != null && t != common; t = t.parent)
                    Execute<IPointerEnterHandler>(t.gameObject, data, (h, d) => h.OnPointerEnter(d));
        }

        private static bool Execute<T>(GameObject go, PointerEventData data, Action<T, PointerEventData> call) where T : class, IEventSystemHandler
        {
            if (go == null) return false;
            List<T> handlers = Live<T>(go);
            foreach (T h in handlers)
            {
                try { call(h, data); }
                catch (Exception e) { Debug.LogException(e); }
            }
            return handlers.Count > 0;
        }

        private static GameObject ExecuteHierarchy<T>(GameObject target, PointerEventData data, Action<T, PointerEventData> call) where T : class, IEventSystemHandler
        {
            for (Transform t = target.transform; t != null; t = t.parent)
                if (Execute(t.gameObject, data, call)) return t.gameObject;
            return null;
        }

        private static GameObject GetHandler<T>(GameObject target) where T : class, IEventSystemHandler
        {
            for (Transform t = target.transform; t != null; t = t.parent)
                if (Live<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }
    }
}
