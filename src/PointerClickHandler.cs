using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace CS {
    /// <summary>
    /// Passes each OnPointerClick the EventSystem delivers to the listeners of handler.
    /// </summary>
    public class PointerClickHandler : MonoBehaviour, IPointerClickHandler {
        public class PointerEvent : UnityEvent<PointerEventData> { }

        public PointerEvent handler = new PointerEvent();

        public void OnPointerClick(PointerEventData eventData) {
            handler.Invoke(eventData);
        }
    }
}
