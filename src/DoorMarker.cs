/*
 * Adds door data to the destroyable marker: a visual name, an open angle defaulting to -170, and
 * Inspector-hidden open and closed positions and rotations for both the door and its visual.
 */
using UnityEngine;

namespace CS
{
	public class DoorMarker : DestroyableMarker
	{
		public string visualName = null;
		public float openAngle = -170;
		[HideInInspector]
		public Vector3 closePosition	= Vector3.zero;
		[HideInInspector]
		public Vector3 closeRotation	= Vector3.zero;
		[HideInInspector]
		public Vector3 openPosition		= Vector3.zero;
		[HideInInspector]
		public Vector3 openRotation		= Vector3.zero;
		[HideInInspector]
		public Vector3 visualClosePosition = Vector3.zero;
		[HideInInspector]
		public Vector3 visualCloseRotation = Vector3.zero;
		[HideInInspector]
		public Vector3 visualOpenPosition = Vector3.zero;
		[HideInInspector]
		public Vector3 visualOpenRotation = Vector3.zero;
	}
}
