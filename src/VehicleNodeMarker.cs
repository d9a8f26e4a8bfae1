/*
 * Component holding a single kind value, which defaults to 1.
 */
using UnityEngine;

namespace CS
{
	[DisallowMultipleComponent]
	public class VehicleNodeMarker : MonoBehaviour 
	{
		public uint kind = 1;
	}
}
