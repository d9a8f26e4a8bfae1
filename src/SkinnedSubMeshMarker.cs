/*
 * Empty marker component holding no data, at most one per object.
 */
using UnityEngine;

namespace CS
{
	[DisallowMultipleComponent]
	public class SkinnedSubMeshMarker : MonoBehaviour 
	{
	}
}
