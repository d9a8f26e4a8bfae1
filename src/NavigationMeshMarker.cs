/*
 * Component carrying only an id hidden in the Inspector; at most one per object.
 */
using UnityEngine;

namespace CS
{
	[DisallowMultipleComponent]
	public class NavigationMeshMarker : MonoBehaviour
	{
		[HideInInspector]
		public uint id = 0;
	}
}
