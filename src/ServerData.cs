/*
 * Plain data record for a server entry: an ID, an IP string and a port number.
 */
using UnityEngine;

namespace CS
{
    public class ServerData
    {
        public ushort mID;
        public string mIP;
        public int mPort;
    }
}
