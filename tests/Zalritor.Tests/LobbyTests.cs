using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Zalritor.Tests
{
    // Start-up, accounts, the main menu controller, saving XP.
    public class LobbyTests : GameTestBase
    {
        static string Info() { return SplashUI.s.txtPlayerInfo.text; }

        [Fact]
        public void StartUp_ReadsGameInfoAndAppliesTheTitlesSettings()
        {
            // Clears the statics that start-up should fill, so the test sees values set by
            // start-up and not ones left over from earlier.
            Game.title = Game.phpFolder = null;
            Game.levelNames = null;
            Game.maxPlayers = 0;
            Game.xpCoef = 1;
            StartServer();
            // saved with Windows line ends
            Host.SetResource("GameInfo", new TextAsset("ZalritorWars\r\n22\r\n2.2\r\nphp3\r\nhttp://127.0.0.1:" + port + "/\r\n"));
            // a mode index stored for a display with more modes
            PlayerPrefs.SetInt("ScreenResIndexPlusOneZalritorWars", 7);
            LoadSplash();
            Assert.Equal(new[] { "ZalritorWars", "22", "2.2", "php3" }, new[] { Game.title, Game.gameVersion, Game.displayVersion, Game.phpFolder });
            // phpPath is the base URL followed by games, the title and the php folder.
            Assert.Equal("http://127.0.0.1:" + port + "/games/ZalritorWars/php3/", phpLogin.phpPath);
            Assert.Contains("ZalritorWars: 22 : 2.2 : php3", Host.Logs);
            Assert.Equal(new[] { "BioDome", "ComingSoon", "ComingSoon", "ComingSoon" }, Game.levelNames);
            Assert.Equal(18, Game.maxPlayers);
            // xpCoef was set to 1 above; the title's settings change it to 0.1.
            Assert.Equal(0.1f, Game.xpCoef, 5);
            Assert.Equal(new[] { 1280, 1600, 1920 }, Game.s.screenResolutions.Select(r => r.width));
            Assert.Equal(3, PlayerPrefs.GetInt("ScreenResIndexPlusOne" + "ZalritorWars"));
            Game.s.applyPlayerPreferredScreenResolutionToFullScreen();
            Assert.Equal(1920, UnityEngine.Screen.width);
            Assert.Contains("[TextArea] Welcome to ZalritorWars !", Screen());
            NoErrors();
        }

        [Fact]
        public void Account_CreateLogOutSignIn_ShowsXPLevelBucksRankBlocksAndCountry()
        {
            StartServer();
            PlayerPrefs.SetString("CountryCode", "DE");
            LoadSplash();
            Click("New Account");
            Host.TypeField("Login:", "racer1");
            Host.TypeField("Pass:", "secret1");
            Host.TypeField("Nickname:", "Speedy fuck");
            Host.Frame();
            // The typed nickname is filtered as it is entered, leaving only "Speedy" in
            // formNickname.
            Assert.Equal("Speedy", phpLogin.formNickname);
            Click("Create Account");
            Until(() => phpLogin.logged, 5, "the new account");
            Assert.StartsWith("Welcome, Speedy!\nLevel 0", Info());
            Assert.Equal("racer1", PlayerPrefs.GetString("savedLogin"));

            Click("Log Out");
            Assert.False(phpLogin.logged);
            Assert.Contains("[Button] Sign In", Screen());
            Assert.DoesNotContain("Speedy", Screen());

            // The points are set on the server while racer1 is logged out, so the next sign-in
            // reads them; the rival with 490000 ranks first, which puts racer1 second.
            Post("playerUpdate.php", "127.0.0.9", "login", "racer1", "honorPoints", "250000");
            Account("rival", "pw123", "Rival", xp: 490000);
            // The block command with msgIP and msgLogin stores one blocked IP and one blocked
            // login, which the sign-in then loads into phpLogin.
            ChatCmd("racer1", "block", "127.0.0.9", "msgIP", "10.1.2.3", "msgLogin", "troll");
            SignIn("racer1", "secret1");
            Until(() => Info().Contains("Rank #2"), 2, "the rank");
            // 250000 points show as XP 25,000, a tenth, just as the guest's 40000 shows as 4,000
            // further on.
            Assert.Equal("Welcome, Speedy!\nLevel 5   XP 25,000 / 36,000\nMotor Bucks $575\nRank #2", Info());
            Assert.Equal("racer1", Game.login);
            Assert.Equal(new[] { "troll" }, phpLogin.blockedLogins);
            Assert.Equal(new[] { "10.1.2.3" }, phpLogin.blockedIPs);
            // Leader lines read nickname, points, country; the DE comes from the CountryCode
            // preference set before the account was made.
            Assert.Contains("Speedy,250000,DE", Post("getLeaders.php", "127.0.0.9"));
            NoErrors();
        }

        [Fact]
        public void Guest_IsKeptByIPAcrossLogins_AndLogOutForgetsIt()
        {
            LoadSplash();
            PlayAsGuest();
            Assert.Equal("127.0.0.1", phpLogin.formLogin);
            Assert.Equal("127.0.0.1", Game.login);
            Assert.StartsWith("Welcome, Guest 1 (Guest)!\nLevel 0", Info());
            Assert.True(Host.RunUntil(() => PhotonNetwork.connected, 2));

            // back from the Garage to Splash, the guest keeps its login and the upgrade bought under it
            Click("Garage");
            Host.Frame();
            // The click at (395, 155) buys a Garage upgrade, leaving $490 of the 500 bucks a
            // level-0 player has.
            Assert.True(Host.ClickAt(395, 155));
            Host.RunFrames(2);
            Click("Back");
            Host.RunSeconds(1);
            Assert.Equal("127.0.0.1", phpLogin.formLogin);
            Click("Garage");
            Host.Frame();
            Assert.Contains("statsDots1", Screen());
            Assert.Contains("$490", Screen());
            Click("Back");
            Host.RunSeconds(1);

            // 40000 points are set on the server for the guest login while it is signed in; the
            // next guest login shows them as level 2 with XP 4,000.
            Post("playerUpdate.php", "127.0.0.9", "login", "127.0.0.1", "honorPoints", "40000");
            Click("Log Out");
            // Log Out clears formLogin, disconnects the network and hides the chat panel, yet the
            // next guest login from the same IP gets the same account back.
            Assert.Equal("", phpLogin.formLogin);
            Assert.False(PhotonNetwork.connected);
            Assert.False(SuperChat.s.chatPanel.activeSelf);
            Assert.Contains("[Button] Sign In", Screen());

            PlayAsGuest();
            Assert.StartsWith("Welcome, Guest 1 (Guest)!\nLevel 2   XP 4,000 / 9,000", Info());
            NoErrors();
        }

        // Each answer of playerLogin.php that the form turns into a message.
        [Theory]
        [InlineData("missingLoginOrPass", "PROBLEM!\nYou must enter your Login and Password!")]
        [InlineData("noAccount", "PROBLEM!\nWe cannot find that Login.\nHave you created an account?")]
        [InlineData("wrongPassword", "PROBLEM!\nYour Login or Password is wrong!")]
        [InlineData("banned", "PROBLEM!\nYou have been banned!\nContact: support@studio-help.example")]
        [InlineData("accountAlreadyExists", "PROBLEM!\nThat Login ID already exists!\n(Please choose another)")]
        [InlineData("nicknameTaken", "PROBLEM!\nNickname \"Speedy\" already exists!\n(Please choose another)")]
        [InlineData("noNickname", "PROBLEM!\nPlease enter a Nickname!")]
        [InlineData("serverDown", "Cannot Connect! (Sorry)\nEmail support at: support@studio-help.example\n")]
        public void LoginForm_ShowsTheServersAnswer(string answer, string message)
        {
            LoadSplash();
            Account("racer1", "secret1", "Speedy");
            // The defaults sign racer1 in correctly; each case changes one input, and a non-null
            // nick switches to the New Account form.
            string login = "racer1", pass = "secret1", nick = null;
            switch (answer)
            {
                case "missingLoginOrPass": login = ""; break;
                case "noAccount": login = "ghost"; break;
                case "wrongPassword": pass = "wrong1"; break;
                case "banned":
                    Account("site_admin", "adminpw", "Warden");
                    // The ban must answer success before racer1 tries to sign in.
                    Assert.Equal("success", ChatCmd("site_admin", "ban", "127.0.0.9", "msgLogin", "racer1"));
                    break;
                case "accountAlreadyExists": nick = "Other"; break;
                case "nicknameTaken": login = "racer2"; nick = "Speedy"; break;
                case "noNickname": login = "racer2"; nick = ""; break;
                // With the server stopped the request fails, and the form shows the cannot-connect
                // message.
                case "serverDown": server.Stop(); break;
            }
            if (nick != null)
            {
                Click("New Account");
                // An empty nick leaves the Nickname field untyped, which produces the noNickname
                // answer.
                if (nick.Length > 0)
                    Host.TypeField("Nickname:", nick);
            }
            Host.TypeField("Login:", login);
            Host.TypeField("Pass:", pass);
            Host.Frame();
            Click(nick != null ? "Create Account" : "Sign In");
            Until(() => !phpLogin.s.formText.Contains("Connecting"), 3, "the answer");
            Assert.Equal(message, phpLogin.s.formText);
            // Two more seconds check that no login follows the answer; the form clears a taken
            // nickname, and after a wrong password or unknown login it clears the password.
            Host.RunSeconds(2);
            Assert.False(phpLogin.logged);
            if (answer == "nicknameTaken")
                Assert.Equal("", phpLogin.formNickname);
            if (answer == "wrongPassword" || answer == "noAccount")
                Assert.Equal("", phpLogin.formPassword);
            NoErrors();
        }

        [Fact]
        public void MainMenu_SinglePlayer_OpensTheMapPanelAndPlaysTheMap()
        {
            LoadSplash();
            MainMenuControler mmc = Object.FindObjectOfType<MainMenuControler>();
            Assert.True(mmc.mainPanel.gameObject.activeSelf);
            Assert.False(mmc.mapPanel.gameObject.activeSelf);
            Click("Single Player");
            Assert.True(Game.isSinglePlayer);
            Assert.Equal("offline", Game.returnToLobbyState);
            Assert.True(mmc.mapPanel.gameObject.activeSelf);
            Assert.False(mmc.mainPanel.gameObject.activeSelf);
            Click("Play Map");
            Assert.Equal("BioDome", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void MainMenu_Online_WaitsForTheLogin_ComesBackToItsMode_LoadsQueuedLevel()
        {
            StartServer();
            Account("racer1", "Speedy1", "Speedy1");
            LoadSplash();
            MainMenuControler mmc = Object.FindObjectOfType<MainMenuControler>();
            // no login known: the wait gives up after about 5 s and the main menu comes back
            Click("Online");
            Assert.True(mmc.loadingMsgPanel.gameObject.activeSelf);
            Assert.False(mmc.mainPanel.gameObject.activeSelf);
            // The loading panel is still up at 4.5 s and gone by 6 s.
            Host.RunSeconds(4.5f);
            Assert.True(mmc.loadingMsgPanel.gameObject.activeSelf);
            Until(() => mmc.mainPanel.gameObject.activeSelf, 1.5f, "the main panel");
            Assert.False(mmc.loadingMsgPanel.gameObject.activeSelf);

            // a known login whose password is the nickname
            phpLogin.formLogin = "racer1";
            phpLogin.formNickname = "Speedy1";
            Click("Online");
            Until(() => mmc.mapPanelMP.gameObject.activeSelf, 5, "the online map panel");
            Assert.True(phpLogin.logged);
            Assert.False(Game.isSinglePlayer);
            Assert.Equal("online", Game.returnToLobbyState);

            // Loading waits 2 s: the scene is still Splash at 1.9 s and Profile by 2.1 s.
            mmc.queueLoadLevel("Profile", 2);
            Host.RunSeconds(1.9f);
            Assert.Equal("Splash", SceneManager.GetActiveScene().name);
            Until(() => SceneManager.GetActiveScene().name == "Profile", 0.2f, "the queued load");
            // back in the splash scene, the online mode comes back
            Click("Back");
            Host.Frame();
            // Returning to Splash creates a new MainMenuControler, so it is looked up again, and
            // it must open on the online map panel.
            mmc = Object.FindObjectOfType<MainMenuControler>();
            Assert.True(mmc.mapPanelMP.gameObject.activeSelf);
            Assert.False(mmc.mainPanel.gameObject.activeSelf);
            Assert.True(SplashUI.s.panel_lobby.activeSelf);
            NoErrors();
        }

        [Fact]
        public void SaveXP_PostsToTheServer_KeepsSinglePlayerLocal_TellsAGuestToLogIn()
        {
            StartServer();
            Account("racer1", "secret1", "Speedy");
            LoadSplash();
            SignIn("racer1", "secret1");
            bool saved = false;
            // Saving 12000 posts it to the server, calls the callback afterwards, and gives level
            // 1.
            Game.s.updateAndSaveClientXP(12000, () => saved = true);
            Until(() => saved, 1, "the save");
            Assert.Equal(12000, phpLogin.initXP);
            Assert.Contains("Speedy,12000,", Post("getLeaders.php", "127.0.0.9"));
            Assert.Equal(1, phpLogin.curLevel);

            // each save calls its own callback once, whether or not the server is asked
            int calls = 0;
            Game.s.updateAndSaveClientXP(12000, () => calls++);
            // Saving the same 12000 again calls back before the call returns.
            Assert.Equal(1, calls);
            phpLogin.isGuest = true;
            // As a guest nothing is posted; the callback still runs, and the screen tells the
            // player to log in.
            Game.s.updateAndSaveClientXP(13000, () => calls++);
            Host.RunFrames(2);
            Assert.Equal(2, calls);
            Assert.Contains("You must Login to save XP!", Screen());
            phpLogin.isGuest = false;

            Game.isSinglePlayer = true;
            // Single player stores 15000 in PlayerPrefs and calls back at once, while the server
            // keeps 12000.
            Game.s.updateAndSaveClientXP(15000, () => calls++);
            Assert.Equal(3, calls);
            Assert.Equal(15000, PlayerPrefs.GetInt("xp"));
            Host.RunFrames(2);
            Assert.Contains("Speedy,12000,", Post("getLeaders.php", "127.0.0.9"));
            Assert.False(Game.s.savingData);
            // a later save without a callback calls none of the earlier ones
            Game.isSinglePlayer = false;
            // A save with no callback posts 16000 and leaves calls at 3.
            Game.s.updateAndSaveClientXP(16000);
            Host.RunFrames(2);
            Assert.Contains("Speedy,16000,", Post("getLeaders.php", "127.0.0.9"));
            Assert.Equal(3, calls);
            NoErrors();
        }

        // Level from XP, the bucks a level gives, the room's level cap, and upgrades bought beyond the bucks.
        [Theory]
        [InlineData(0, -1, 0, 0, 500, 500)]
        [InlineData(1000000, -1, 3, 10, 775, 665)]
        [InlineData(1000000, 3, 3, 10, 530, 530)]
        [InlineData(0, -1, 6, 0, 500, 500)]
        public void UpdateXPstats_LevelAndBucks(int xp, int maxLevel, int upgradeLevel, int level, int total, int cur)
        {
            // Rows: no XP gives level 0 and 500 bucks. 1000000 XP gives level 10 and 775 bucks,
            // and upgrade level 3 spends 110 of them, leaving 665. With the room capped at 3 in
            // the garage, curLevel stays 10, the bucks come to 530 and the upgrade is reset.
            // Upgrade level 6 at level 0 costs more than the 500 bucks, so it is reset too.
            LoadSplash();
            phpLogin.formLogin = "racer1";
            // isInGarage follows whether a cap is set, so it is true only in the capped row.
            Game.s.isInGarage = maxLevel > 0;
            // The key begins with the login that formLogin is set to above.
            PlayerPrefs.SetInt("racer1.0.2", upgradeLevel);
            MainMenu.chosenRoomMaxLevel = maxLevel;
            phpLogin.curXP = xp;
            phpLogin.updateXPstats();
            Assert.Equal(level, phpLogin.curLevel);
            Assert.Equal(level, Game.curPlayerLevel);
            Assert.Equal(total, phpLogin.totalMotorBucks);
            Assert.Equal(cur, phpLogin.curMotorBucks);
            // bought more than the bucks allow, or the level was capped in the garage: the upgrades are reset
            Assert.Equal(cur == total ? 0 : upgradeLevel, PlayerPrefs.GetInt("racer1.0.2"));
        }
    }
}
