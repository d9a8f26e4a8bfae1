using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CS {
    /// <summary>
    /// Passes each OnPointerUp the EventSystem delivers to the listeners of handler.
    /// </summary>
    public class PointerUpHandler : MonoBehaviour, IPointerUpHandler {
        public class PointerEvent : UnityEvent<PointerEventData> { }

        public PointerEvent handler = new PointerEvent();

        public void OnPointerUp(PointerEventData eventData) {
            handler.Invoke(eventData);
        }
    }
}
