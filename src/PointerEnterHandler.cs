using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CS {
    /// <summary>
    /// Passes each OnPointerEnter the EventSystem delivers to the listeners of handler.
    /// </summary>
    public class PointerEnterHandler : MonoBehaviour, IPointerEnterHandler {
        public class PointerEvent : UnityEvent<PointerEventData> { }

        public PointerEvent handler = new PointerEvent();

        public void OnPointerEnter(PointerEventData eventData) {
            handler.Invoke(eventData);
        }
    }
}
