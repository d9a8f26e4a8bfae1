/*
 * Shelter marker that adds a roof name and a roof object hidden in the Inspector.
 */
using UnityEngine;

namespace CS
{
	[DisallowMultipleComponent]
	public class RoomMarker : ShelterMarker 
	{
		public string roofName = null;
		[HideInInspector]
		public GameObject roof = null;
	}
}
