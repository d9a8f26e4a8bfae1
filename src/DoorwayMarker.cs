/*
 * Component holding an id and position hidden in the Inspector, plus an editable list of doors.
 */
using UnityEngine;
using System.Collections.Generic;

namespace CS
{
	[DisallowMultipleComponent]
	public class DoorwayMarker : MonoBehaviour
	{
		[HideInInspector]
		public uint id = 0;
		[HideInInspector]
		public Vector3 position = Vector3.zero;
		public List<DoorMarker> doors = new List<DoorMarker>();
	}
}
