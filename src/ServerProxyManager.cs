/*
 * Holds one process-wide set of up to four network proxies: login, world, battle over TCP and
 * battle over UDP. Each slot is null until its Connect method runs and goes back to null when its
 * Disconnect method runs, so every getter can return null. The owner must call Update to drive
 * each live proxy. Shutdown closes every slot through DisconnectAll.
 */
using UnityEngine;

namespace CS
{
	public class ServerProxyManager
	{
		/// <summary>
		/// Built once by the static constructor; the private constructor blocks any other instance.
		/// </summary>
		private static readonly ServerProxyManager instance;
		
		// Login Server Proxy
		protected LoginServerProxy mLoginServerProxy;

		// World Server Proxy
		protected WorldServerProxy mWorldServerProxy;

		// Tcp Server Proxy
		protected BattleTcpServerProxy mBattleTcpServerProxy;

		// Udp Server Proxy
		protected BattleUdpServerProxy mBattleUdpServerProxy;

        static ServerProxyManager()
        {
            instance = new ServerProxyManager();
        }

        private ServerProxyManager()
        {
        }

        public static ServerProxyManager Instance
        {
            get
            {
                return instance;
            }
        }
		
		public void Shutdown()
		{
            DisconnectAll();
		}

		/// <summary>
		/// Forwards the elapsed time to each proxy that is set and skips null slots, so a proxy
		/// advances only while something calls this.
		/// </summary>
		public void Update(float deltaTime)
		{
            if (mLoginServerProxy != null)
            {
                mLoginServerProxy.Update(deltaTime);
            }
            if (mWorldServerProxy != null)
            {
                mWorldServerProxy.Update(deltaTime);
            }
            if (mBattleTcpServerProxy != null)
            {
                mBattleTcpServerProxy.Update(deltaTime);
            }
            if (mBattleUdpServerProxy != null)
            {
                mBattleUdpServerProxy.Update(deltaTime);
            }
		}
		
		public LoginServerProxy GetLoginServerProxy()
		{
			return mLoginServerProxy;
		}
		
		/// <summary>
		/// Any previous login proxy is closed and replaced with a fresh one. The new proxy stays
		/// stored even when Connect returns false, so a failed attempt still needs
		/// DisconnectWithLoginServer to clear the slot.
		/// </summary>
		public bool ConnectToLoginServer(string ip, int port)
		{
			if (mLoginServerProxy != null)
			{
				mLoginServerProxy.Close();
			}
			mLoginServerProxy = new LoginServerProxy();
			return mLoginServerProxy.Connect(ip, port);
		}
		
		/// <summary>
		/// Closes the proxy before dropping the reference; with an empty slot this does nothing.
		/// </summary>
		public void DisconnectWithLoginServer()
		{
			if (mLoginServerProxy != null)
			{
                mLoginServerProxy.Close();
				mLoginServerProxy = null;
			}
		}

		public WorldServerProxy GetWorldServerProxy()
		{
			return mWorldServerProxy;
		}
		
		/// <summary>
		/// Same close-and-replace pattern as ConnectToLoginServer, including keeping the proxy
		/// after a failed Connect.
		/// </summary>
		public bool ConnectToWorldServer(string ip, int port)
		{
			if (mWorldServerProxy != null)
			{
				mWorldServerProxy.Close();
			}
			mWorldServerProxy = new WorldServerProxy();
			return mWorldServerProxy.Connect(ip, port);
		}
		
		public void DisconnectWithWorldServer()
		{
			if (mWorldServerProxy != null)
			{
                mWorldServerProxy.Close();
				mWorldServerProxy = null;
			}
		}

		public BattleTcpServerProxy GetBattleTcpServerProxy()
		{
			return mBattleTcpServerProxy;
		}
		
		public bool ConnectToBattleTcpServer(string ip, int port)
		{
			if (mBattleTcpServerProxy != null)
			{
				mBattleTcpServerProxy.Close();
			}
			mBattleTcpServerProxy = new BattleTcpServerProxy();
			return mBattleTcpServerProxy.Connect(ip, port);
		}
		
		public void DisconnectWithBattleTcpServer()
		{
			if (mBattleTcpServerProxy != null)
			{
                mBattleTcpServerProxy.Close();
				mBattleTcpServerProxy = null;
			}
		}

		public BattleUdpServerProxy GetBattleUdpServerProxy()
		{
			return mBattleUdpServerProxy;
		}
		
		public bool ConnectToBattleUdpServer(string ip, int port)
		{
			if (mBattleUdpServerProxy != null)
			{
				mBattleUdpServerProxy.Close();
			}
			mBattleUdpServerProxy = new BattleUdpServerProxy();
			return mBattleUdpServerProxy.Connect(ip, port);
		}
		
		public void DisconnectWithBattleUdpServer()
		{
			if (mBattleUdpServerProxy != null)
			{
                mBattleUdpServerProxy.Close();
				mBattleUdpServerProxy = null;
			}
		}
		
		/// <summary>
		/// Runs in the order login, world, battle TCP, battle UDP; empty slots are skipped, so this
		/// can be called repeatedly.
		/// </summary>
		public void DisconnectAll()
		{
            DisconnectWithLoginServer();
            DisconnectWithWorldServer();
            DisconnectWithBattleTcpServer();
            DisconnectWithBattleUdpServer();
		}
	}
}
