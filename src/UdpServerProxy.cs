/*
 * A UdpPeer subclass with only an empty constructor.
 */
using UnityEngine;

namespace CS
{
	public class UdpServerProxy : UdpPeer
    {
        public UdpServerProxy()
        {
        }

    }
}
