/*
 * Adds latency and packet-loss measurement on top of TcpPeer. While pinging is enabled, UpdatePing
 * sends a MSG_PING carrying the current Time.time every PingInterval seconds. It records each ping
 * in a sliding window of the last NumSampledPings entries. When the reply arrives through
 * OnReceive, HandlePing derives latency from the echoed timestamp and marks the matching entry
 * answered, and RecalcPacketLoss then counts the window's unanswered entries.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

namespace CS
{
    public class TcpServerProxy : TcpPeer
    {
        public class PingStatus
        {
            public float mTimeStamp;
            /// <summary>
            /// Starts as lost and is cleared only when a reply with a matching timestamp arrives.
            /// </summary>
            public bool mLost = true;

            public PingStatus(float timeStamp)
            {
                mTimeStamp = timeStamp;
            }
        }


        // Ping Settings
        public static float PingInterval = 2.0f;
        public static int NumSampledPings = 5;

        protected bool mPingEnabled;
        protected float mPingDelta;
        /// <summary>
        /// Round-trip time of the last handled reply, in milliseconds.
        /// </summary>
        protected float mLatency;
        protected int mPacketLoss;
        protected List<PingStatus> mPings = new List<PingStatus>();


        public TcpServerProxy()
        {
        }

        public bool IsPingEnabled()
        {
            return mPingEnabled;
        }

        public void SetPingEnabled(bool enabled)
        {
            mPingEnabled = enabled;
        }

        public float GetLatency()
        {
            return mLatency;
        }

        public int GetPacketLoss()
        {
            return mPacketLoss;
        }

        /// <summary>
        /// HandlePing rereads the packet from its start, so this reader's position doesn't matter;
        /// message types other than MSG_PING are ignored here.
        /// </summary>
        protected override void OnReceive(byte[] packet)
        {
            MemoryStream memStream = new MemoryStream(packet);
            BinaryReader reader = new BinaryReader(memStream);

            UInt16 length = reader.ReadUInt16();
            UInt16 msgType = reader.ReadUInt16();

            NetMessage message = (NetMessage)msgType;
            switch (message)
            {
                case NetMessage.MSG_PING:
                    HandlePing(packet);
                    break;
            }

            reader.Close();
            memStream.Close();
        }

        protected override void OnUpdate(float deltaTime)
        {
            UpdatePing(deltaTime);
        }

        protected void HandlePing(byte[] packet)
        {
            MemoryStream memStream = new MemoryStream(packet);
            BinaryReader reader = new BinaryReader(memStream);

            UInt16 length = reader.ReadUInt16();
            UInt16 msgType = reader.ReadUInt16();
            float sendTime = reader.ReadSingle();

            // Example: a ping sent at 10.00 s and handled at 10.05 s gives 50 ms; a negative
            // difference is clamped to 0.
            mLatency = Mathf.Max(Time.time - sendTime, 0) * 1000;
            foreach (PingStatus item in mPings)
            {
                if (Mathf.Approximately(item.mTimeStamp, sendTime))
                {
                    item.mLost = false;
                    break;
                }
            }
            RecalcPacketLoss();

            reader.Close();
            memStream.Close();
        }

        protected void UpdatePing(float deltaTime)
        {
            if (mPingEnabled)
            {
                mPingDelta += deltaTime;
                // The check is strictly greater: with 0.5 s frames and a 2.0 s interval, the ping
                // goes out on the fifth frame, and the reset discards the extra 0.5 s.
                if (mPingDelta > PingInterval)
                {
                    float timeStamp = Time.time;
                    RequestPing(timeStamp);

                    mPings.Add(new PingStatus(timeStamp));

                    // Oldest entries drop off first; a late reply to an evicted ping still sets
                    // latency but marks no entry.
                    while (mPings.Count > NumSampledPings)
                    {
                        mPings.RemoveAt(0);
                    }
                    RecalcPacketLoss();

                    mPingDelta = 0f;
                }
            }
        }

        protected void RequestPing(float timeStamp)
        {
            NetPacket packet = new NetPacket();
            packet.Push((UInt16)NetMessage.MSG_PING);
            // Pushes the type and then the timestamp, the layout HandlePing reads after the length
            // and type fields.
            packet.Push(timeStamp);
            packet.UpdateHeader();
            Send(packet.Base);
        }

        protected void RecalcPacketLoss()
        {
            mPacketLoss = 0;
            int numPingsMinusOne = mPings.Count;
            // The last and newest entry is never counted. With five samples, only indices 0 to 3
            // are checked, so loss ranges from 0 to 4.
            for (int indice = 0; indice < numPingsMinusOne - 1; indice++)
            {
                if (mPings[indice].mLost)
                {
                    mPacketLoss++;
                }
            }
        }
    }
}
