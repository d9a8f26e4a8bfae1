// Stand-in for the QQ Game OpenAPI web service (an outside service, not rebuilt here): a small HTTP listener that
// answers GET <base>qqgame_get_user_info.php?openid=..&openkey=..[&pid=..] with the JSON profile the client reads
// (QQGameOpenAPI / GUIEntityLoginQQGame), computed from the request: ret 0 when openid and openkey are given, with the
// profile that the accounts table (QQ/QQAccounts.txt, read at start) keeps for the openid, or for an openid not in it
// a plain adult account (the openid as nickname, fcm 0, no blue or yellow VIP); ret 1 otherwise. Base address:
// BaseUrl (the game's QQGameOpenAPI.API_BASE_URLS must point there).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

namespace GameServer
{
    public sealed class QQOpenApi
    {
        /// <summary>The accounts table, copied beside the server's assembly.</summary>
        public static readonly string AccountsFile = Path.Combine(AppContext.BaseDirectory, "QQ", "QQAccounts.txt");

        Server mServer;
        TcpListener mListener;
        /// <summary>The table's rows by openid: openid, nickname, fcm, 4 blue VIP fields, 4 yellow VIP fields.</summary>
        readonly Dictionary<string, string[]> mAccounts = new Dictionary<string, string[]>();

        public int Port { get; private set; }
        public string BaseUrl => "http://" + mServer.Settings.Host + ":" + Port + "/fcgi/api/";

        public void Start(Server server)
        {
            mServer = server;
            foreach (string[] fields in File.ReadAllLines(AccountsFile).Where(l => l.Length > 0 && l[0] != '#').Select(l => l.Split('\t')))
                mAccounts[fields[0]] = fields;
            IPAddress ip;
            mListener = new TcpListener(IPAddress.TryParse(server.Settings.Host, out ip) ? ip : IPAddress.Any, server.Settings.QQPort);
            mListener.Start();
            Port = ((IPEndPoint)mListener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "QQ accept" }.Start();
        }

        public void Stop() => mListener?.Stop();

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = mListener.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Answer(client));
                }
            }
            catch (Exception) { }   // listener stopped
        }

        void Answer(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                string target = request.Length > 1 ? request[1] : "";
                int q = target.IndexOf('?');
                string path = q < 0 ? target : target.Substring(0, q);
                var query = HttpUtility.ParseQueryString(q < 0 ? "" : target.Substring(q + 1));
                string status = "200 OK", body;
                if (request[0] != "GET" || !path.EndsWith("/qqgame_get_user_info.php"))
                {
                    status = "404 Not Found";
                    body = "";
                }
                else
                    body = JsonSerializer.Serialize(Profile(query["openid"], query["openkey"]));
                lock (mServer.Lock) mServer.Log("Q <- GET " + target + " -> " + status + " " + body);
                byte[] content = Encoding.UTF8.GetBytes(body);
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Type: application/json\r\nContent-Length: "
                    + content.Length + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                stream.Write(content, 0, content.Length);
            }
        }

        /// <summary>Blue VIP flags as JSON booleans, yellow ones and the levels as numbers, fcm as a string.</summary>
        Dictionary<string, object> Profile(string openId, string openKey)
        {
            if (string.IsNullOrEmpty(openId) || string.IsNullOrEmpty(openKey))
                return new Dictionary<string, object> { ["ret"] = 1, ["msg"] = "openid and openkey are required" };
            if (!mAccounts.TryGetValue(openId, out string[] a))
                a = new[] { openId, openId, "0", "false", "false", "0", "false", "0", "0", "0", "0" };
            return new Dictionary<string, object>
            {
                ["ret"] = 0, ["msg"] = "", ["nickname"] = a[1], ["fcm"] = a[2],
                ["is_blue_vip"] = bool.Parse(a[3]), ["is_blue_year_vip"] = bool.Parse(a[4]), ["blue_vip_level"] = int.Parse(a[5]), ["is_super_blue_vip"] = bool.Parse(a[6]),
                ["is_yellow_vip"] = int.Parse(a[7]), ["is_yellow_year_vip"] = int.Parse(a[8]), ["yellow_vip_level"] = int.Parse(a[9]), ["is_yellow_high_vip"] = int.Parse(a[10]),
            };
        }
    }
}
