/*
 * Empty marker component, at most one per object; RoomMarker extends it.
 */
using UnityEngine;

namespace CS
{
	[DisallowMultipleComponent]
	public class ShelterMarker : MonoBehaviour 
	{
	}
}
