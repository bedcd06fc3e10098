/*
 * Drives the lobby chat end to end. A server is started, other players get accounts and post
 * messages from their own addresses through ChatCmd, and the client's chat shows them as MsgBtn
 * entries in SuperChat.s.msgBtns. The helpers find entries in that list by a text fragment, type
 * into the chat input, and read which moderation buttons an entry shows. Wherever the client polls
 * or posts in the background, the tests wait with Until, so each assertion runs after the request
 * it depends on has come back.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Zalritor.Tests
{
    // The lobby chat; other players' clients talk to the server from addresses of their own.
    public class ChatTests : GameTestBase
    {
        const string OtherIP = "127.0.0.2", PalIP = "127.0.0.3";

        static MsgBtn Msg(string text)
        {
            // The `m &&` test uses Unity's bool conversion to skip destroyed buttons. The result
            // is null when no entry matches, which is how Shown reports a deleted or blocked
            // message as gone.
            return SuperChat.s.msgBtns.FirstOrDefault(m => m && m.msgText.Contains(text));
        }

        static bool Shown(string text) { return Msg(text) != null; }

        static void Say(string text)
        {
            // Waits up to 1 s for the chat input, then focuses it, types, presses Return and runs
            // one frame so the send starts before the caller goes on.
            Until(() => SuperChat.s.inputField.isActiveAndEnabled, 1, "the chat input");
            Host.Focus("ChatInput");
            Host.Type(text);
            Host.PressReturn();
            Host.Frame();
        }

        void Other(string login, string nick, string ip, string msg)
        {
            // The account must exist before the player joins the lobby, and it must be in the
            // lobby before its message is posted.
            Account(login, "pw123", nick, ip);
            ChatCmd(login, "addLobbyPlayer", ip);
            ChatCmd(login, "sendLobbyChat", ip, "myMessagesTxt", msg);
        }

        // Which of Block, Delete, Kick, Ban a message's buttons offer.
        static string Offers(MsgBtn m)
        {
            // The names keep the fixed order Block, Delete, Kick, Ban. An admin looking at another
            // player's message gets "Block,Delete,Kick,Ban", and anyone looking at their own
            // message gets "Delete".
            return string.Join(",", new[] { m.blockBtn, m.delBtn, m.kickBtn, m.banBtn }.Where(b => b.gameObject.activeSelf).Select(b => b.name));
        }

        [Fact]
        public void LobbyChat_PollsMessages_SendsCleanedText_ListsNicknames()
        {
            StartServer();
            Other("other", "Other Guy", OtherIP, "[3] [Other Guy] hello all");
            LoadSplash();
            PlayAsGuest();
            Until(() => Shown("hello all"), 2, "the first poll");
            Assert.Contains("[Button] ChatMsg(Clone): [3] [Other Guy] hello all", Screen());
            // Spaces in nicknames become underscores: "Other Guy" gives Other_Guy and the guest
            // gives Guest_1, each followed by a newline.
            Until(() => SplashUI.s.tLobbyNicknames.text == "Other_Guy\nGuest_1\n", 1, "the nickname list");

            ChatCmd("other", "sendLobbyChat", OtherIP, "myMessagesTxt", "[3] [Other Guy] second");
            Host.Frame();
            // One frame is not enough, because messages only arrive on the next poll; the 5.1 s
            // limit allows for one full poll interval.
            Assert.False(Shown("second"));
            Until(() => Shown("second"), 5.1f, "the next poll");

            Say("what the fuck~");
            SuperChat.s.startGetLobbyChat(); // a poll under way as the message goes
            Until(() => Shown("what the"), 1, "my message");
            Host.RunFrames(2);
            // The server has rewritten the word before storing it, so the other player also
            // receives the cleaned text. The count of 3 (hello all, second, my message) shows that
            // the poll running during the send did not add a duplicate.
            Assert.Equal("[0] [Guest 1] what the ♥-", Msg("what the").msgText);
            Assert.Equal("", SuperChat.s.inputField.text);
            Assert.Equal(3, SuperChat.s.msgBtns.Count);
            Assert.Contains("what the ♥-", ChatCmd("other", "getLobbyChat", OtherIP, "lastMsgID", "2"));

            // logged out and in again, the history is shown once
            Click("Log Out");
            PlayAsGuest();
            Host.RunSeconds(1);
            // Logging in again reloads the history, and the list still holds 3 entries rather than
            // 6.
            Assert.Equal(3, SuperChat.s.msgBtns.Count);
            NoErrors();
        }

        [Fact]
        public void PlayersButtons_BlockOthers_DeleteOwn()
        {
            StartServer();
            Other("other", "Other Guy", OtherIP, "spam one");
            LoadSplash();
            PlayAsGuest();
            Say("my note");
            Until(() => Shown("spam one") && Shown("my note"), 2, "the messages");
            Host.Frame();
            Assert.Equal("Block", Offers(Msg("spam one")));
            Assert.Equal("Delete", Offers(Msg("my note")));
            Assert.False(Msg("spam one").optionsPanel.activeSelf);

            // The options panel stays hidden until the message itself is clicked.
            Click("spam one");
            Assert.True(Msg("spam one").optionsPanel.activeSelf);
            Click("Block");
            Until(() => !Shown("spam one"), 1, "the block");
            // A block records both the address and the login, on the client and on the server.
            Assert.Contains(OtherIP, phpLogin.blockedIPs);
            Assert.Contains("other", phpLogin.blockedLogins);
            Assert.Contains(OtherIP, ChatCmd("127.0.0.1", "getChatBlocks", "127.0.0.1"));
            ChatCmd("other", "sendLobbyChat", OtherIP, "myMessagesTxt", "spam two");
            // Six seconds is longer than one poll, so "spam two" would have arrived if the block
            // had not held.
            Host.RunSeconds(6);
            Assert.False(Shown("spam two"));
            Assert.True(Shown("my note"));

            Click("[0] [Guest 1] my note");
            Click("Delete");
            Until(() => !Shown("my note"), 1, "the delete");
            Assert.DoesNotContain("my note", ChatCmd("other", "getLobbyChat", OtherIP, "lastMsgID", "0"));
            Assert.Empty(SuperChat.s.msgBtns);
            NoErrors();
        }

        [Fact]
        public void AdminsButtons_KickAndBanOthers()
        {
            StartServer();
            Account("site_admin", "adminpw", "Warden");
            Other("other", "Other Guy", OtherIP, "bad words");
            Other("pal", "Pal", PalIP, "nice game");
            LoadSplash();
            SignIn("site_admin", "adminpw");
            // The check must finish before Say, so that the message goes out with the [ADMIN] tag
            // instead of the numbered one.
            Until(() => SuperChat.s.isAdmin, 1, "the admin check");
            Say("order please");
            Until(() => Shown("bad words") && Shown("nice game") && Shown("order please"), 2, "the messages");
            Host.Frame();
            Assert.Equal("[ADMIN] [Warden] order please", Msg("order please").msgText);
            Assert.Equal("Block,Delete,Kick,Ban", Offers(Msg("bad words")));
            Assert.Equal("Delete", Offers(Msg("order please")));

            Click("bad words");
            Click("Ban");
            Until(() => !Shown("bad words"), 1, "the ban");
            // A ban locks the login and the chat: playerLogin.php answers "banned" and
            // checkIfAdmin answers "chatBanned".
            Assert.Equal("banned", Post("playerLogin.php", OtherIP, "formLogin", "other", "formPassword", "pw123"));
            Assert.Equal("chatBanned", ChatCmd("other", "checkIfAdmin", OtherIP));

            Click("nice game");
            Click("Kick");
            Until(() => !Shown("nice game"), 1, "the kick");
            // A kick removes the player's messages and drops them from the nickname list but
            // leaves everyone else's messages. checkIfAdmin answers "false" rather than
            // "chatBanned", so a kick is not a ban.
            string history = ChatCmd("pal", "getLobbyChat", PalIP, "lastMsgID", "0");
            Assert.DoesNotContain("nice game", history);
            Assert.Contains("order please", history);
            Assert.Equal("false", ChatCmd("pal", "checkIfAdmin", PalIP));
            Assert.DoesNotContain("Pal", ChatCmd("pal", "getLobbyNicknames", PalIP));
            NoErrors();
        }
    }
}
