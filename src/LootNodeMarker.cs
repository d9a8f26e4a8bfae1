/*
 * Component holding a loot type, quantity and data, which default to 0, 1 and 1.
 */
using UnityEngine;

namespace CS
{
	[DisallowMultipleComponent]
	public class LootNodeMarker : MonoBehaviour 
	{
		public ushort type = 0;
		public uint quantity = 1;
		public uint data = 1;
	}
}
