// Stand-in for the game's PHP web server: answers the .php endpoints under /games/<title>/<phpFolder>/ from in-memory state.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Threading;
using System.Web;

namespace Zalritor.Server
{
    public class GameServer
    {
        class Account { public string login, password, nickname, countryCode = string.Empty; public int xp; }
        class Message { public int id; public string ip, login, nickname, msg; }
        class Blocks { public List<string> ips = new List<string>(), logins = new List<string>(); }
        class LobbyPlayer { public string nickname; public DateTime seen; }

        public const string adminLogin = "site_admin";
        const int lobbyTimeoutSeconds = 60, chatHistory = 50, leadersCount = 100;
        static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        readonly string newsPath = Path.Combine(AppContext.BaseDirectory, "news.txt");
        readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        readonly List<Message> messages = new List<Message>();
        readonly Dictionary<string, LobbyPlayer> lobby = new Dictionary<string, LobbyPlayer>();
        readonly Dictionary<string, Blocks> blocks = new Dictionary<string, Blocks>();
        readonly HashSet<string> bans = new HashSet<string>();
        int lastMsgID, guestCount, status;
        HttpListener listener;
        Thread thread;

        /// <summary>0 = any free port; returns the port bound on 127.0.0.1.</summary>
        public int Start(int port)
        {
            for (int attempt = 0; ; attempt++)
            {
                int p = port != 0 ? port : freePort();
                var l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + p + "/");
                try { l.Start(); }
                catch (HttpListenerException) when (port == 0 && attempt < 5) { l.Close(); continue; }
                listener = l;
                port = p;
                break;
            }
            thread = new Thread(serve) { IsBackground = true, Name = "GameServer" };
            thread.Start();
            return port;
        }

        public void Stop()
        {
            listener?.Close();
            thread?.Join();
            listener = null;
            thread = null;
        }

        static int freePort()
        {
            var t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            int p = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
            return p;
        }

        // One thread answers every request in turn, so the state needs no locks.
        void serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch { return; }
                string text;
                status = 200;
                try
                {
                    var req = ctx.Request;
                    NameValueCollection f = HttpUtility.ParseQueryString(req.Url.Query);
                    if (req.HasEntityBody)
                        using (var r = new StreamReader(req.InputStream, Encoding.UTF8))
                            f.Add(HttpUtility.ParseQueryString(r.ReadToEnd()));
                    string[] parts = req.Url.AbsolutePath.Trim('/').Split('/');
                    if (parts.Length == 4 && parts[0] == "games")
                        text = answer(parts[3], f, req.RemoteEndPoint.Address.ToString());
                    else
                        text = fail("notFound", 404);
                }
                catch (Exception e) { text = fail(e.Message, 500); }
                try
                {
                    byte[] body = Encoding.UTF8.GetBytes(text);
                    ctx.Response.StatusCode = status;
                    ctx.Response.ContentType = "text/plain; charset=utf-8";
                    ctx.Response.ContentLength64 = body.Length;
                    ctx.Response.OutputStream.Write(body, 0, body.Length);
                    ctx.Response.Close();
                }
                catch { }
            }
        }

        string fail(string text, int code = 403)
        {
            status = code;
            return text;
        }

        static int toInt(string s)
        {
            int.TryParse(s, out int v);
            return v;
        }

        static string json(object o) => JsonSerializer.Serialize(o, jsonOptions);

        Account find(string login) => login != null && accounts.TryGetValue(login, out var a) ? a : null;

        bool nicknameTaken(string nick) => accounts.Values.Any(a => string.Equals(a.nickname, nick, StringComparison.OrdinalIgnoreCase));

        string answer(string page, NameValueCollection f, string ip)
        {
            Account a;
            switch (page)
            {
                case "playerLogin.php":
                    return playerLogin(f, ip);
                case "playerUpdate.php":
                    a = find(f["login"]);
                    if (a == null) return fail("noAccount");
                    if (bans.Contains(a.login)) return fail("banned");
                    a.xp = toInt(f["honorPoints"]);
                    return "success";
                case "getRank.php":
                    a = find(f["loginName"]);
                    return a == null ? "0" : (1 + accounts.Values.Count(o => o.xp > a.xp && !bans.Contains(o.login))).ToString();
                case "getLeaders.php":
                    return string.Join("~", accounts.Values.Where(o => !bans.Contains(o.login))
                        .OrderByDescending(o => o.xp).Take(leadersCount)
                        .Select(o => o.nickname.Replace(",", " ") + "," + o.xp + "," + (o.countryCode.Length == 2 ? o.countryCode : "XX")));
                case "playerSetCountryCode.php":
                    a = find(f["login"]);
                    string code = (f["countryCode"] ?? string.Empty).Trim();
                    if (a == null) return fail("noAccount");
                    if (code.Length != 2) return fail("badCountryCode", 400);
                    a.countryCode = code.ToUpperInvariant();
                    return "success";
                case "callback.php":
                    if (f["callback"] != "getNews") return fail("unknownCallback", 400);
                    return File.Exists(newsPath) ? File.ReadAllText(newsPath).Trim() : string.Empty;
                case "log.php":
                    Console.WriteLine("log.php [" + f["gameVersion"] + "] " + f["formLogin"] + " (" + f["formNickname"] + ") from " + ip + ": " + f["cause"]);
                    return "success";
                case "chat.php":
                    return chat(f, ip);
            }
            return fail("notFound", 404);
        }

        string playerLogin(NameValueCollection f, string ip)
        {
            string login = f["formLogin"] ?? string.Empty, pass = f["formPassword"] ?? string.Empty;
            string nick = (f["formNickname"] ?? string.Empty).Trim();
            Account a;
            if (login == "Guest" && pass == "Guest" && f["requestNickname"] == "1")
            {
                if (bans.Contains(ip)) return "banned";
                if ((a = find(ip)) == null)
                {
                    string n;
                    do n = "Guest " + (++guestCount); while (nicknameTaken(n));
                    accounts[ip] = a = new Account { login = ip, password = string.Empty, nickname = n };
                }
                return ip + "~" + a.xp + "~" + a.nickname;
            }
            if (login.Length == 0 || pass.Length == 0) return "missingLoginOrPass";
            a = find(login);
            if (f["guiMode"] == "newAccount")
            {
                if (a != null) return "accountAlreadyExists";
                if (nick.Length == 0) return "inform-PROBLEM!\nPlease enter a Nickname!";
                if (nicknameTaken(nick)) return "nicknameTaken";
                accounts[login] = new Account { login = login, password = pass, nickname = nick };
                return "createdAccount";
            }
            if (a == null) return "noAccount";
            if (a.password != pass) return "wrongPassword";
            if (bans.Contains(login)) return "banned";
            return a.nickname + "~" + a.xp;
        }

        void touch(string login)
        {
            if (lobby.TryGetValue(login, out var p)) p.seen = DateTime.UtcNow;
        }

        string chat(NameValueCollection f, string ip)
        {
            string login = f["formLogin"] ?? string.Empty, cmd = f["command"] ?? string.Empty;
            Account a = find(login);
            bool admin = login == adminLogin && a != null;
            foreach (var gone in lobby.Where(p => (DateTime.UtcNow - p.Value.seen).TotalSeconds > lobbyTimeoutSeconds).Select(p => p.Key).ToList())
                lobby.Remove(gone);
            Blocks b;
            switch (cmd)
            {
                case "getChatBlocks":
                    blocks.TryGetValue(login, out b);
                    return json(new { blockedIPs = b == null ? string.Empty : string.Join("~", b.ips),
                        blockedLogins = b == null ? string.Empty : string.Join("~", b.logins) });
                case "checkIfAdmin":
                    return admin ? "true" : bans.Contains(login) ? "chatBanned" : "false";
                case "getLobbyChat":
                    touch(login);
                    int after = toInt(f["lastMsgID"]);
                    var news = messages.Where(m => m.id > after).TakeLast(chatHistory).ToList();
                    if (news.Count == 0) return "Nothing New";
                    return json(news.Select(m => new { m.id, m.ip, m.login, m.nickname, m.msg, ban = bans.Contains(m.login) ? 1 : 0 }));
                case "sendLobbyChat":
                    string text = (f["myMessagesTxt"] ?? string.Empty).Trim();
                    if (a == null) return fail("noAccount");
                    if (bans.Contains(login)) return fail("chatBanned");
                    if (text.Length == 0) return fail("emptyMessage", 400);
                    messages.Add(new Message { id = ++lastMsgID, ip = ip, login = login, nickname = a.nickname, msg = text });
                    touch(login);
                    return "success";
                case "addLobbyPlayer":
                    if (a == null) return fail("noAccount");
                    if (bans.Contains(login)) return fail("banned");
                    lobby[login] = new LobbyPlayer { nickname = a.nickname, seen = DateTime.UtcNow };
                    return "success";
                case "getLobbyNicknames":
                    touch(login);
                    return string.Join("~", lobby.Values.Select(p => p.nickname));
                case "removeLobbyPlayer":
                    lobby.Remove(login);
                    return "success";
                case "delete":
                    var msg = messages.Find(m => m.id == toInt(f["msgID"]));
                    if (msg == null) return fail("noMessage", 404);
                    if (!admin && (a == null || msg.login != login)) return fail("notAllowed");
                    messages.Remove(msg);
                    return "success";
                case "kick":
                case "ban":
                    string target = f["msgLogin"] ?? string.Empty;
                    if (!admin) return fail("notAdmin");
                    if (target.Length == 0 || target == login) return fail("badTarget", 400);
                    messages.RemoveAll(m => m.login == target);
                    lobby.Remove(target);
                    if (cmd == "ban") bans.Add(target);
                    return "success";
                case "block":
                    if (a == null) return fail("noAccount");
                    if (!blocks.TryGetValue(login, out b)) blocks[login] = b = new Blocks();
                    string bIP = f["msgIP"] ?? string.Empty, bLogin = f["msgLogin"] ?? string.Empty;
                    if (bIP.Length > 0 && bIP != ip && !b.ips.Contains(bIP)) b.ips.Add(bIP);
                    if (bLogin.Length > 0 && bLogin != login && !b.logins.Contains(bLogin)) b.logins.Add(bLogin);
                    return "success";
            }
            return fail("unknownCommand", 400);
        }
    }
}
