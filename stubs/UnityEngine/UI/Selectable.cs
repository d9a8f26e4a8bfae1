// Stand-in for UnityEngine.UI.Selectable, ColorBlock, Button, Toggle, Scrollbar, ScrollRect (engine not available here).
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public static ColorBlock defaultColorBlock { get { return new ColorBlock { normalColor = Color.white }; } }
    }

    /// <summary>Takes pointer down/up/enter/exit as Unity's does (so they stop at it); interactable only while no
    /// enabled CanvasGroup above it turns interaction off. image: the one set, else the Image on its object.</summary>
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        private Image mImage;

        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Image image { get { return mImage != null ? mImage : GetComponent<Image>(); } set { mImage = value; } }

        public virtual bool IsInteractable() { return interactable && EventSystem.GroupsAllow(gameObject, g => g.interactable); }

        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        private ButtonClickedEvent mOnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return mOnClick; } set { mOnClick = value; } }

        /// <summary>A left click invokes onClick while the button is active, enabled and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
                onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }

        private ToggleEvent mOnValueChanged = new ToggleEvent();
        private bool mIsOn;

        public ToggleEvent onValueChanged { get { return mOnValueChanged; } set { mOnValueChanged = value; } }

        /// <summary>A change invokes onValueChanged.</summary>
        public bool isOn
        {
            get { return mIsOn; }
            set { if (mIsOn == value) return; mIsOn = value; onValueChanged.Invoke(value); }
        }

        /// <summary>A left click flips isOn while the toggle is active, enabled and interactable.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
                isOn = !isOn;
        }
    }

    public class Scrollbar : Selectable { }

    /// <summary>Positions are kept only (no content moves). viewport: the one set, else the ScrollRect's own rect
    /// (what Unity views through when none is set).</summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private RectTransform mViewport;

        public float horizontalNormalizedPosition { get; set; }
        public float verticalNormalizedPosition { get; set; }
        public RectTransform viewport { get { return mViewport != null ? mViewport : transform as RectTransform; } set { mViewport = value; } }

        public virtual void OnBeginDrag(PointerEventData eventData) { }
        public virtual void OnDrag(PointerEventData eventData) { }
        public virtual void OnEndDrag(PointerEventData eventData) { }
    }
}
