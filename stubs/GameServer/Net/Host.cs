// Stand-in for the game servers' TCP front end (no server code exists here): a listener, one receive thread per
// connection cutting the client's framing (u16 total length incl. itself, u16 opcode, body), and a dispatch table
// from NetMessage to the handler methods marked [Handler] on the concrete server. Every message is handled under the
// owning Server's lock, so state stays consistent; MSG_PING is echoed on every link.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using CS;

namespace GameServer
{
    /// <summary>Marks a method <c>void M(Session s, Reader r)</c> as the handler of one message id.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class HandlerAttribute : Attribute
    {
        public readonly NetMessage Id;
        /// <summary>World link: the session must have a created player (false: logged in is enough).</summary>
        public bool NeedsPlayer = true;
        public HandlerAttribute(NetMessage id) { Id = id; }
    }

    /// <summary>Marks a parameterless method called once when the server object is built (to subscribe to events).</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class SetupAttribute : Attribute { }

    public enum SessionState { Connected, Queued, Online }

    /// <summary>One client connection.</summary>
    public sealed class Session
    {
        public readonly Host Host;
        public readonly int Id;
        public SessionState State;
        /// <summary>World link: the account that logged in on it (null before MSG_PLAYER_LOGIN).</summary>
        public Account Account;
        public ServerPlayer Player => Account?.Player;
        public bool Closed { get; private set; }
        internal readonly Socket Socket;

        internal Session(Host host, int id, Socket socket)
        {
            Host = host;
            Id = id;
            Socket = socket;
        }

        public override string ToString() => Host.Link + Id + (Account != null ? "(" + Account.Name + ")" : "");

        /// <summary>Sends one message (dropped when the link is closed). Call under the server lock. A failed send
        /// only shuts the link down: its receive thread closes it once the lock is free, so no close handler runs
        /// inside a caller that is walking a list of players.</summary>
        public void Send(Packet p)
        {
            if (Closed) return;
            Host.Server.Log(this + " -> " + p.Id + " " + p.Fields);
            try { Socket.Send(p.ToBytes()); }
            catch (Exception) { Shutdown(); }
        }

        void Shutdown()
        {
            try { Socket.Shutdown(SocketShutdown.Both); } catch (Exception) { }
        }

        /// <summary>Closes the link; the host's close handling runs once. Call under the server lock.</summary>
        public void Close()
        {
            if (Closed) return;
            Closed = true;
            Shutdown();
            Socket.Close();
            Host.Server.Log(this + " closed");
            Host.Closed(this);
        }
    }

    public abstract class Host
    {
        public readonly Server Server;
        public readonly string Link;
        public int Port { get; private set; }
        /// <summary>Open sessions, in connection order.</summary>
        public readonly List<Session> Sessions = new List<Session>();

        /// <summary>The [Handler] methods of the concrete server, by message id.</summary>
        protected readonly Dictionary<NetMessage, (Action<Session, Reader> Run, HandlerAttribute Info)> Handlers = new Dictionary<NetMessage, (Action<Session, Reader>, HandlerAttribute)>();
        TcpListener mListener;
        int mNextSession;

        protected Host(Server server, string link)
        {
            Server = server;
            Link = link;
            foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                HandlerAttribute h = m.GetCustomAttribute<HandlerAttribute>();
                if (h != null)
                    Handlers[h.Id] = ((Action<Session, Reader>)m.CreateDelegate(typeof(Action<Session, Reader>), this), h);
            }
            foreach (MethodInfo m in GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (m.GetCustomAttribute<SetupAttribute>() != null) m.Invoke(this, null);
        }

        public void Start(int port)
        {
            IPAddress ip;
            mListener = new TcpListener(IPAddress.TryParse(Server.Settings.Host, out ip) ? ip : IPAddress.Any, port);
            mListener.Start();
            Port = ((IPEndPoint)mListener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = Link + " accept" }.Start();
        }

        public void Stop()
        {
            mListener?.Stop();
            lock (Server.Lock)
                foreach (Session s in Sessions.ToArray()) s.Close();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    Socket socket = mListener.AcceptSocket();
                    socket.NoDelay = true;
                    socket.SendTimeout = 5000;
                    Session s;
                    lock (Server.Lock)
                    {
                        s = new Session(this, ++mNextSession, socket);
                        Sessions.Add(s);
                        Server.Log(s + " connected from " + socket.RemoteEndPoint);
                    }
                    new Thread(() => Receive(s)) { IsBackground = true, Name = s.ToString() }.Start();
                }
            }
            catch (Exception) { }   // listener stopped
        }

        void Receive(Session s)
        {
            NetBuffer buffer = new NetBuffer();
            byte[] temp = new byte[8192];
            try
            {
                int r;
                while ((r = s.Socket.Receive(temp)) > 0)
                {
                    buffer.Push(temp, r);
                    while (buffer.Size >= 4 && buffer.Size >= BitConverter.ToUInt16(buffer.Base, 0))
                    {
                        int len = BitConverter.ToUInt16(buffer.Base, 0);
                        if (len < 4) throw new InvalidOperationException("bad packet length " + len);
                        byte[] packet = new byte[len];
                        Buffer.BlockCopy(buffer.Base, 0, packet, 0, len);
                        buffer.Pop(len);
                        lock (Server.Lock) Dispatch(s, packet);
                    }
                }
            }
            catch (Exception e) when (!(e is SocketException || e is ObjectDisposedException))
            {
                lock (Server.Lock) Server.Log(s + " error: " + e.Message);
            }
            catch (Exception) { }
            lock (Server.Lock) s.Close();
        }

        void Dispatch(Session s, byte[] packet)
        {
            if (s.Closed) return;
            NetMessage id = (NetMessage)BitConverter.ToUInt16(packet, 2);
            Reader r = new Reader(packet);
            if (id == NetMessage.MSG_PING)
            {
                float t = r.F32("t");
                Server.Log(s + " <- " + id + " " + r.Fields);
                s.Send(new Packet(NetMessage.MSG_PING).F32(t, "t"));
                return;
            }
            (Action<Session, Reader> Run, HandlerAttribute Info) h;
            if (!Handlers.TryGetValue(id, out h))
            {
                Server.Log(s + " <- " + id + " (" + (packet.Length - 4) + " B, no handler)");
                return;
            }
            if (!Accepts(s, h.Info))
            {
                Server.Log(s + " <- " + id + " (ignored: " + (s.Account == null ? "not logged in" : "no player") + ")");
                return;
            }
            Server.BeginReceive(s + " <- " + id, r);
            try { h.Run(s, r); }
            catch (Exception e) { Server.Log(s + " error in " + id + " handler: " + e); }   // Log writes the received line first
            Server.EndReceive();
        }

        /// <summary>Whether a session may run a handler (the world link needs a login, and mostly a player).</summary>
        protected virtual bool Accepts(Session s, HandlerAttribute h) => true;

        internal void Closed(Session s)
        {
            Sessions.Remove(s);
            OnClosed(s);
        }

        protected virtual void OnClosed(Session s) { }
    }
}
