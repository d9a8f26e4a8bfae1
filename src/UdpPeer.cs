/*
 * The UDP counterpart of TcpPeer, without retries, socket options or a disconnect callback.
 * Connect fixes the IPv4 remote end point and starts a background thread that appends each
 * received datagram to mBuffer under mLock. Update drains that buffer with the same two-byte
 * length framing, so datagrams are treated as one continuous stream and a packet may span several
 * of them.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace CS {
    public class UdpPeer {
        protected Socket mSocket = null;
        protected Thread mThread = null;
        protected object mLock = new object();

        protected byte[] mTempBuffer = new byte[8192];
        protected NetBuffer mBuffer = new NetBuffer();

        public UdpPeer() {
        }

        public bool Connect(string address, int port) {
            try {
                IPEndPoint ipe = null;
                IPAddress ip;
                if (IPAddress.TryParse(address, out ip)) {
                    ipe = new IPEndPoint(ip, port);
                } else {
                    IPHostEntry iphe = Dns.GetHostEntry(address);
                    foreach (IPAddress a in iphe.AddressList) {
                        if (a.AddressFamily == AddressFamily.InterNetwork) {
                            ipe = new IPEndPoint(a, port);
                            break;
                        }
                    }
                }

                mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Connecting a datagram socket only sets the default remote end point and
                // exchanges no data, so success here does not show that the peer is reachable.
                mSocket.Connect(ipe);

                if (mSocket == null || !mSocket.Connected) {
                    Close();
                } else {
                    mThread = new Thread(StartReceive);
                    mThread.IsBackground = true;
                    mThread.Start();
                }


            } catch (Exception e) {
                Debug.LogWarning(e);
                Close();
            }

            // Success is judged by the socket existing, not by its Connected state.
            return mSocket != null;
        }

        public void Close() {
            if (mSocket != null) {
                Socket sk = mSocket;
                mSocket = null;
                sk.Close();
            }
        }

        public void Send(byte[] data) {
            if (mSocket == null) {
                return;
            }
            try {
                // check socket connetion states
                if (mSocket.Poll(0, SelectMode.SelectWrite)) {
                    mSocket.Send(data);
                }
            } catch (Exception e) {
                Debug.LogWarning(e);
                // A failed send closes the socket without any callback, and later Sends return at
                // once.
                Close();
            }
        }

        public void Update(float deltaTime) {
            lock (mLock) {
                // OnReceive runs while mLock is held, so the receive thread waits until dispatch
                // ends.
                DispatchRecvBuffer();
            }

            OnUpdate(deltaTime);
        }

        protected void StartReceive() {
            Socket sk = mSocket;
            try {
                while (sk != null && mSocket == sk) {

                    if (sk.Poll(-1, SelectMode.SelectRead) && mSocket == sk) {
                        int r = sk.Receive(mTempBuffer);
                        // An empty datagram is ignored rather than treated as a close.
                        if (r > 0) {
                            lock (mLock) {
                                mBuffer.Push(mTempBuffer, r);
                            }
                        }
                    }
                }
            } catch (Exception e) {
                Debug.LogWarning(e);
                // The socket is closed only if it is still the current one, so a Close made
                // elsewhere is not repeated.
                if (mSocket == sk) {
                    Close();
                }
            }
        }

        /// <summary>
        /// A malformed length closes the socket and discards the bytes held in mBuffer.
        /// </summary>
        protected void DispatchRecvBuffer() {
            try {
                while (true) {
                    int h = ExtraNetPacket();
                    if (h > 0) {
                        byte[] packet = new byte[h];
                        // The packet is copied out before Pop, which shifts the remaining bytes
                        // down inside Base.
                        Buffer.BlockCopy(mBuffer.Base, 0, packet, 0, h);
                        OnReceive(packet);
                        mBuffer.Pop(h);
                    } else {
                        break;
                    }
                }
            } catch (Exception e) {
                Debug.LogWarning(e);
                mBuffer.Clear();
                Close();
            }
        }

        /// <summary>
        /// Same framing as TcpPeer: returns the first packet's length including the header, 0 while
        /// the packet is incomplete, and throws for a length below the header size.
        /// </summary>
        protected int ExtraNetPacket() {
            if (mBuffer.Size < NetPacket.NetPacketHeaderSize) {
                return 0;
            }
            ushort sz = BitConverter.ToUInt16(mBuffer.Base, 0);
            if (sz < NetPacket.NetPacketHeaderSize) {
                throw new FormatException("Invalid packet size: " + sz + ".");
            }
            if (mBuffer.Size < sz) {
                return 0;
            }
            return sz;
        }

        protected virtual void OnReceive(byte[] packet) { }

        protected virtual void OnUpdate(float deltaTime) { }
    }
}
