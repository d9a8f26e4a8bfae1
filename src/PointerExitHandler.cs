using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CS {
    /// <summary>
    /// Passes each OnPointerExit the EventSystem delivers to the listeners of handler.
    /// </summary>
    public class PointerExitHandler : MonoBehaviour, IPointerExitHandler {
        public class PointerEvent : UnityEvent<PointerEventData> { }

        public PointerEvent handler = new PointerEvent();

        public void OnPointerExit(PointerEventData eventData) {
            handler.Invoke(eventData);
        }
    }
}
