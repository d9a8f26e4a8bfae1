/*
 * Per-object data component: an id and visual object hidden in the Inspector, plus editable flags
 * and health.
 */
using UnityEngine;

namespace CS
{
	[DisallowMultipleComponent]
	public class DestroyableMarker : MonoBehaviour
	{
		[HideInInspector]
		public uint id = 0;
		[HideInInspector]
		public GameObject visual = null;
		public uint flags = 0;
		public float health = 0;
	}
}
