/*
 * Toggles the linked doorway on pointer press, closing it when open and opening it otherwise; with
 * no doorway it does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace CS{
	public class DoorWayClickable : MonoBehaviour, IPointerDownHandler{

		public Doorway mDoorway;

		public void OnPointerDown (PointerEventData eventData)
		{
			if (mDoorway == null) {
				return;
			}

			if (mDoorway.IsOpen ()) {
				mDoorway.Close ();
			} else {
				mDoorway.Open ();
			}

		}
	}
}
