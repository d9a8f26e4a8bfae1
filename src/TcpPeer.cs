/*
 * A TCP client that splits the incoming byte stream into length-prefixed packets. Connect resolves
 * the address, opens an IPv4 socket with retries and starts a background thread that blocks on the
 * socket and appends whatever arrives to mBuffer under mLock. Update is called from the game loop:
 * it drains complete packets from that buffer into OnReceive and raises OnDisconnect once the
 * socket is gone and nothing is left to dispatch. Subclasses supply the behaviour by overriding
 * OnReceive, OnDisconnect and OnUpdate.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace CS {
    public class TcpPeer {
        /// <summary>
        /// Number of connect attempts; with the default of one, the first failure ends Connect.
        /// </summary>
        public static uint SocketConnectTimes = 1;
        public static int SocketReceiveTimeout = 1000;     // ms
        public static int SocketSendTimeout = 1000;        // ms
        /// <summary>
        /// Passed to LingerOption, so Close waits up to this many seconds for unsent data.
        /// </summary>
        public static int SocketLingerTime = 10;           // s

        protected Socket mSocket = null;
        protected Thread mThread = null;
        protected object mLock = new object();

        /// <summary>
        /// Receive scratch space: each read takes at most 8192 bytes, which are then copied into
        /// mBuffer.
        /// </summary>
        protected byte[] mTempBuffer = new byte[8192];
        protected NetBuffer mBuffer = new NetBuffer();

        public TcpPeer() {
        }

        public Socket GetSocket() {
            return mSocket;
        }

        public bool Connect(string address, int port) {
            try {
                for (int i = 1; i <= SocketConnectTimes; i ++) {
                    try {
                        IPEndPoint ipe = null;
                        IPAddress ip;
                        if (IPAddress.TryParse(address, out ip)) {
                            // 使用IP地址连接
                            ipe = new IPEndPoint(ip, port);
                        } else {
                            // 使用域名连接
                            IPHostEntry iphe = Dns.GetHostEntry(address);
                            // The socket is IPv4 only, so the first IPv4 address is taken.
                            foreach (IPAddress a in iphe.AddressList) {
                                if (a.AddressFamily == AddressFamily.InterNetwork) {
                                    ipe = new IPEndPoint(a, port);
                                    break;
                                }
                            }
                        }

                        mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        mSocket.Connect(ipe);

                        if (mSocket == null || !mSocket.Connected) {
                            Close();
                        } else {
                            mSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
                            mSocket.NoDelay = true;
                            mSocket.ReceiveTimeout = SocketReceiveTimeout;
                            mSocket.SendTimeout = SocketSendTimeout;
                            mSocket.LingerState = new LingerOption(true, SocketLingerTime);

                            // The receive thread is a background thread so it does not keep the
                            // process alive; it reads mSocket when it starts, so the field must be
                            // set before Start.
                            mThread = new Thread(StartReceive);
                            mThread.IsBackground = true;
                            mThread.Start();
                        }
                    } catch (Exception e) {
                        Debug.LogWarning("Connect failed(" + i + " times).");
                        LogException(e);
                        Close();
                        // On the last attempt the exception is rethrown to the outer catch, which
                        // logs the address and leaves Connect returning false; earlier attempts
                        // fall through and loop again.
                        if (i >= SocketConnectTimes) {
                            // Rethrow Exception
                            throw e;
                        }
                    }

                    if (mSocket != null && mSocket.Connected) {
                        break;
                    }
                }
            } catch (Exception) {
                Debug.LogWarning("Connect failed: " + address + ":" + port + ".");
                Close();
            }

            return mSocket != null && mSocket.Connected;
        }

        public void Close() {
            if (mSocket != null) {
                Socket sk = mSocket;
                // The field is cleared before the socket is closed so that the receive thread,
                // which compares mSocket with its own socket, leaves its loop.
                mSocket = null;
                sk.Close();
            }
        }

        public void Send(byte[] data) {
            if (mSocket == null) {
                return;
            }
            // Poll with a zero timeout returns at once; when the socket is not writable, the data
            // is skipped without error.
            try {
                // check socket connetion states
                if (mSocket.Poll(0, SelectMode.SelectWrite)) {
                    mSocket.Send(data);
                }
            } catch (Exception e) {
                Debug.LogWarning("Send failed: " + mSocket.RemoteEndPoint + ".");
                LogException(e);
                // A failed send closes the socket and calls OnDisconnect on the calling thread at
                // once.
                Close();
                OnDisconnect();
            }
        }

        public void Update(float deltaTime) {
            // OnReceive and OnDisconnect run while mLock is held, so the receive thread waits to
            // append new data until dispatch ends.
            lock (mLock) {
                DispatchRecvBuffer();

                // Disconnect is reported only after buffered packets are dispatched; it is raised
                // on every Update while no socket is open, including before the first Connect.
                if (mSocket == null && mBuffer.Size <= 0) {
                    OnDisconnect();
                }
            }

            OnUpdate(deltaTime);
        }

        protected void StartReceive() {
            Socket sk = mSocket;
            try {
                while (sk != null && mSocket == sk) {

                    // Blocks until data arrives. The check after Poll covers a Close, or a new
                    // Connect, made during the wait.
                    if (sk.Poll(-1, SelectMode.SelectRead) && mSocket == sk) {
                        int r = sk.Receive(mTempBuffer);
                        // Receive returning zero means the peer closed the connection in an
                        // orderly way.
                        if (r > 0) {
                            lock (mLock) {
                                mBuffer.Push(mTempBuffer, r);
                            }
                        } else {
                            Close();
                        }
                    }
                }
            } catch (Exception e) {
                // After a Close from elsewhere mSocket no longer matches, so the resulting error
                // from the closed socket is neither logged nor closed again.
                if (mSocket == sk) {
                    Debug.LogWarning("Disconnect from " + sk.RemoteEndPoint + ".");
                    LogException(e);
                    Close();
                }
            }
        }

        /// <summary>
        /// OnReceive runs before Pop, so a handler that throws leaves the packet in the buffer and
        /// the catch then closes the connection and drops what is still buffered.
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
                Socket sk = mSocket;
                Debug.LogWarning("Disconnect from " + (sk != null ? sk.RemoteEndPoint.ToString() : "closed socket") + ".");
                LogException(e);
                Close();
                mBuffer.Clear();
                OnDisconnect();
            }
        }

        /// <summary>
        /// Returns the full length of the first packet, header included, or 0 while too few bytes
        /// have arrived. BitConverter reads the length in the host's byte order; on a little-endian
        /// host the bytes 05 00 give 5, so the result is 0 with Size 4 and 5 with Size 7. A length
        /// below the header size throws, and the caller then closes the connection.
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

        protected void LogException(Exception e) {
            Debug.LogWarning(e);

            // Socket errors also log their numeric codes.
            SocketException se = e as SocketException;
            if (se != null) {
                Debug.LogWarning(string.Format("ErrorCode: {0}, NativeErrorCode: {1}, SocketErrorCode: {2}.", se.ErrorCode, se.NativeErrorCode, se.SocketErrorCode));
            }
        }

        protected virtual void OnDisconnect() { }

        protected virtual void OnReceive(byte[] packet) { }

        protected virtual void OnUpdate(float deltaTime) { }
    }
}
