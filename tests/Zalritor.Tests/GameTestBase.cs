/*
 * Gives each test a known starting state and the helpers the tests use to drive the game. The
 * constructor resets the host and disconnects the network layer. It then writes back the static
 * login, game and menu fields an earlier test may have changed, and registers the scenes. Because
 * those fields are static, this reset is what stops one test's state from reaching the next.
 * StartServer has to run before Post, Account or ChatCmd can reach a server, because they build
 * their URLs from port; LoadSplash calls it itself when no server exists yet. Dispose stops the
 * server only if one was started.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Zalritor.Example;
using Zalritor.Server;

namespace Zalritor.Tests
{
    // Fresh engine, Photon and game statics for each test; the game server stand-in started on demand.
    public abstract class GameTestBase : IDisposable
    {
        protected GameServer server;
        protected int port;

        protected GameTestBase()
        {
            Host.Reset();
            Host.Quiet = true;
            PhotonNetwork.Disconnect();
            PhotonMaster.Clear();
            // The login flag is cleared through reflection on the non-public static _logged field;
            // if no such field exists, GetField returns null and the SetValue call throws a
            // NullReferenceException.
            typeof(phpLogin).GetField("_logged", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            phpLogin.OnLoggedOut.RemoveAllListeners();
            phpLogin.isGuest = phpLogin.lockForms = phpLogin.chatBanned = false;
            phpLogin.loggedWithIP = phpLogin.formLogin = phpLogin.formNickname = phpLogin.formPassword = string.Empty;
            phpLogin.curXP = phpLogin.initXP = phpLogin.xp = phpLogin.curLevel = phpLogin.curRank = phpLogin.curMotorBucks = 0;
            phpLogin.updateXPstats_prevXP = -1;
            phpLogin.blockedIPs.Clear();
            phpLogin.blockedLogins.Clear();
            Game.isSinglePlayer = Game.netOff = Game.curChoiceLocked = false;
            Game.upgradesEnabled = Game.chatEnabled = true;
            Game.returnToLobbyState = Game.chosenMapName = Game.login = string.Empty;
            Game.chosenCarNum = Game.curPlayerLevel = Game.curRank = 0;
            MainMenu.chosenRoomMaxLevel = MainMenu.chosenRoomMinLevel = -1;
            Scenes.Register();
        }

        public virtual void Dispose()
        {
            server?.Stop();
        }

        // Starts the server stand-in and points GameInfo at it.
        protected void StartServer()
        {
            server = new GameServer();
            // The port that Start returns, not the 0 passed in, is kept and used in every URL
            // built below.
            port = server.Start(0);
            // GameInfo has five lines, which LobbyTests reads back as title, game version, display
            // version, php folder and base URL; the base URL points at the server just started.
            Host.SetResource("GameInfo", new TextAsset("ZalritorWars\n22\n2.2\nphp3\nhttp://127.0.0.1:" + port + "/"));
        }

        protected void LoadSplash()
        {
            if (server == null)
                StartServer();
            Host.LoadScene("Splash");
            Host.Frame();
        }

        // A request to the server as another player's client would make it, from a loopback address of its own.
        protected string Post(string page, string fromIP, params string[] fields)
        {
            var form = new List<KeyValuePair<string, string>>();
            // Fields come in name, value pairs; with an odd count the last name has no value and
            // is dropped, so three fields give one pair.
            for (int i = 0; i + 1 < fields.Length; i += 2)
                form.Add(new KeyValuePair<string, string>(fields[i], fields[i + 1]));
            var handler = new SocketsHttpHandler
            {
                ConnectCallback = async (ctx, ct) =>
                {
                    var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // Binding the socket to fromIP before connecting makes the server see that
                    // loopback address as the client's, so one machine can act as several players
                    // with different IPs.
                    s.Bind(new IPEndPoint(IPAddress.Parse(fromIP), 0));
                    await s.ConnectAsync(ctx.DnsEndPoint, ct);
                    // Passing true makes the stream own the socket, so the socket is closed when
                    // the stream is disposed.
                    return new NetworkStream(s, true);
                }
            };
            // Result blocks until the reply text has been read; the HttpClient, and with it the
            // handler, is disposed after every call.
            using (var c = new HttpClient(handler))
                return c.PostAsync("http://127.0.0.1:" + port + "/games/ZalritorWars/php3/" + page, new FormUrlEncodedContent(form))
                    .Result.Content.ReadAsStringAsync().Result;
        }

        protected void Account(string login, string pass, string nick, string ip = "127.0.0.9", int xp = 0, string country = null)
        {
            // Posts with guiMode newAccount; the XP and country posts follow only when xp is above
            // 0 or a country is given.
            Post("playerLogin.php", ip, "formLogin", login, "formPassword", pass, "formNickname", nick, "guiMode", "newAccount");
            if (xp > 0)
                Post("playerUpdate.php", ip, "login", login, "honorPoints", xp.ToString());
            if (country != null)
                Post("playerSetCountryCode.php", ip, "login", login, "countryCode", country);
        }

        protected string ChatCmd(string login, string command, string ip = "127.0.0.9", params string[] more)
        {
            // The extra name, value pairs in more go after the login and command fields.
            var f = new List<string> { "formLogin", login, "command", command };
            f.AddRange(more);
            return Post("chat.php", ip, f.ToArray());
        }

        protected static string Screen() { return Host.ScreenText(); }

        protected static void Click(string label)
        {
            // On failure the screen text is put in the message so it shows what could have been
            // clicked; after a successful click one frame runs so its effect is applied before the
            // next step.
            if (!Host.Click(label))
                throw new Xunit.Sdk.XunitException("nothing to click: " + label + "\n" + Host.ScreenText());
            Host.Frame();
        }

        protected static void Until(Func<bool> condition, float seconds, string what)
        {
            // The timeout message includes the screen text and every error the host collected,
            // which often explains why the wait never ended.
            if (!Host.RunUntil(condition, seconds))
                throw new Xunit.Sdk.XunitException("timed out waiting for " + what + "\n" + Host.ScreenText() + "\n" + string.Join("\n", Host.Errors));
        }

        protected static void NoErrors()
        {
            Xunit.Assert.True(Host.Errors.Count == 0, string.Join("\n", Host.Errors));
        }

        // Signs in through phpLogin's IMGUI form and waits for the lobby.
        protected static void SignIn(string login, string pass)
        {
            Host.TypeField("Login:", login);
            Host.TypeField("Pass:", pass);
            // One frame runs between typing and clicking, so the form has the typed values before
            // Sign In is handled.
            Host.Frame();
            Click("Sign In");
            Until(() => phpLogin.logged, 8, "login as " + login);
        }

        protected static void PlayAsGuest()
        {
            Click("Play as Guest");
            Until(() => phpLogin.logged, 8, "guest login");
        }
    }
}
