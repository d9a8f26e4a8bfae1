/*
 * Component holding a unit type and a weight, which default to 0 and 1.
 */
using UnityEngine;

namespace CS
{
	[DisallowMultipleComponent]
	public class UnitNodeMarker : MonoBehaviour 
	{
		public ushort type = 0;
		public float weight = 1.0f;
	}
}
