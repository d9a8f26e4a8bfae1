using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CS {
    /// <summary>
    /// Passes each OnPointerDown the EventSystem delivers to the listeners of handler.
    /// </summary>
    public class PointerDownHandler : MonoBehaviour, IPointerDownHandler {
        public class PointerEvent : UnityEvent<PointerEventData> { }

        public PointerEvent handler = new PointerEvent();

        public void OnPointerDown(PointerEventData eventData) {
            handler.Invoke(eventData);
        }
    }
}
