/*
 * Loads the splash scene, logs in as a guest, and checks the UI the lobby builds: room rows and
 * totals from PhotonMaster rooms, the create-room panel, the leaders and news panels fed by a
 * server from StartServer, the IMGUI garage's upgrade buying and selling, and the profile scene.
 * Each test starts with Lobby, and most wait in Listed for the room list before clicking. Rows and
 * T read label text by child name, so renaming a row's children breaks them. Scenes are checked by
 * the active scene's name, and money and upgrade levels by the static fields and PlayerPrefs they
 * live in.
 */
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Zalritor.Tests
{
    // The room list, creating a room, leaders and news, the garage, the profile tab.
    public class RoomTests : GameTestBase
    {
        /// <summary>
        /// Builds room custom properties with levelName BioDome and state Battle as defaults. The
        /// arguments are key, value pairs that add or override entries, e.g. Props("maxLevel", 9)
        /// adds maxLevel 9. A trailing key with no value is dropped, because the loop needs both i
        /// and i + 1 in range.
        /// </summary>
        static Hashtable Props(params object[] kv)
        {
            var h = new Hashtable { ["levelName"] = "BioDome", ["curGameState"] = GameState.Battle };
            for (int i = 0; i + 1 < kv.Length; i += 2)
                h[kv[i]] = kv[i + 1];
            return h;
        }

        /// <summary>
        /// Reads the Text on the named child of a row; a row without that child throws, so every
        /// row, the create row included, must carry all four label children.
        /// </summary>
        static string T(Transform row, string child) { return row.Find(child).GetComponent<Text>().text; }

        // "room|players|map|mode|enabled" for each room button, in order.
        static string[] Rows()
        {
            // Rows come out in sibling order under roomBtnsParentTF, so the asserted arrays also
            // check the listing order.
            return SplashUI.s.roomBtnsParentTF.Cast<Transform>().Select(r => T(r, "Text_Room") + "|" + T(r, "Text_Players") + "|"
                + T(r, "Text_Map") + "|" + T(r, "Text_Mode") + "|" + r.GetComponent<Button>().interactable).ToArray();
        }

        static string Scene() { return SceneManager.GetActiveScene().name; }

        void Lobby()
        {
            LoadSplash();
            PlayAsGuest();
        }

        // The create button shows from the fourth refresh of the list on.
        static void Listed()
        {
            // Waits up to 5 for the create row to appear, then runs one more frame before the
            // caller reads the rows.
            Until(() => SplashUI.s.roomBtnsParentTF.Cast<Transform>().Any(r => T(r, "Text_Room") == "[ CREATE NEW ]"), 5, "the room list");
            Host.Frame();
        }

        /// <summary>
        /// Arena with 3 players shows 3 / 8 and its maxLevel as Max:9 in the mode column; Crowded
        /// with 8 shows [FULL] and a disabled button; the totals add the players, 3 + 8 = 11, over
        /// 2 rooms.
        /// </summary>
        [Fact]
        public void RoomList_ShowsRoomsCountsAndCreateButton_JoinLoadsGarage()
        {
            Lobby();
            PhotonMaster.OpenRoom("Arena", 3, 10, Props("maxLevel", 9));
            PhotonMaster.OpenRoom("Crowded", 8, 10, Props());
            Listed();
            Assert.Equal(new[] { "Arena|3 / 8|BioDome| Max:9|True", "Crowded|[FULL]|BioDome||False", "[ CREATE NEW ]||||True" }, Rows());
            Assert.Equal("11 Players\n2 Rooms", SplashUI.s.playersRoomsTxt.text);

            // After Clear and a new Arena with 1 player, a second of refreshes drops Crowded and
            // the totals switch to the singular forms 1 Player and 1 Room.
            PhotonMaster.Clear();
            PhotonMaster.OpenRoom("Arena", 1, 10, Props("maxLevel", 9));
            Host.RunSeconds(1);
            Assert.Equal(new[] { "Arena|1 / 8|BioDome| Max:9|True", "[ CREATE NEW ]||||True" }, Rows());
            Assert.Equal("1 Player\n1 Room", SplashUI.s.playersRoomsTxt.text);

            // Joining a listed room loads the garage and copies its name, map and maxLevel into
            // the static choices, with the guest not the host.
            Click("Arena");
            Assert.Equal("Garage", Scene());
            Assert.Equal("Arena", MainMenu.chosenRoomName);
            Assert.Equal("BioDome", Game.chosenMapName);
            Assert.Equal(9, MainMenu.chosenRoomMaxLevel);
            Assert.False(MainMenu.pIsHost);
            NoErrors();
        }

        // Full rooms, level limits, newer network versions, idle rooms and races about to start; Find lists players.
        [Fact]
        public void RoomList_Filters_AndFindModeByPlayer()
        {
            Lobby();
            PhotonMaster.OpenRoom("Open", 3, 10, Props("roomNicknames", "Ann,Bob"));
            PhotonMaster.OpenRoom("Eight", 8, 10, Props("roomNicknames", "Dee"));
            PhotonMaster.OpenRoom("Pros", 2, 10, Props("minLevel", 5, "roomNicknames", "Eve"));
            PhotonMaster.OpenRoom("Nine", 9, 10, Props("roomNicknames", "Fay"));
            PhotonMaster.OpenRoom("Future", 1, 10, Props("netVersion", Game.netVersion + 1));
            PhotonMaster.OpenRoom("Waiting", 1, 10, Props("curGameState", GameState.Idle));
            PhotonMaster.OpenRoom("Starting", 1, 10, Props("countdownToRace", 10.0));
            PhotonMaster.OpenRoom("Later", 1, 10, Props("countdownToRace", 30.0));
            Listed();
            // Future with a newer netVersion, Waiting in Idle and Starting with a countdown of 10
            // are left out, while Later with 30 stays; Nine with 9 players is shown full like
            // Eight, and Pros is disabled for the guest by its Min:5.
            Assert.Equal(new[] {
                "Open|3 / 8|BioDome||True", "Eight|[FULL]|BioDome||False", "Pros|2 / 8|BioDome| Min:5|False",
                "Nine|[FULL]|BioDome||False", "Later|1 / 8|BioDome||True", "[ CREATE NEW ]||||True" }, Rows());

            // Find lists one row per nickname in roomNicknames split at commas, so Open gives Ann
            // and Bob, and rooms without roomNicknames drop out; [FULL] moves to the mode column
            // since the players column holds the name.
            Click("Find");
            Host.RunSeconds(1);
            Assert.Equal(new[] {
                "Open|Ann|BioDome||True", "Open|Bob|BioDome||True", "Eight|Dee|BioDome|[FULL]|False",
                "Pros|Eve|BioDome| Min:5|False", "Nine|Fay|BioDome|[FULL]|False" }, Rows());
            // Clicking a Find row joins its room just like a normal row.
            Click("Open");
            Assert.Equal("Garage", Scene());
            Assert.Equal("Open", MainMenu.chosenRoomName);
            NoErrors();
        }

        /// <summary>
        /// The create button swaps the listing panel for the create panel; the room gets Room plus
        /// four digits, the chosen min level and the host flag, and Play Map then loads the map at
        /// level 0.
        /// </summary>
        [Fact]
        public void CreateRoom_NamesItLoadsGarage_ThenTheChosenMap()
        {
            Lobby();
            Listed();
            Click("[ CREATE NEW ]");
            Assert.True(SplashUI.s.panel_createRoom.activeSelf);
            Assert.False(SplashUI.s.panel_RoomListing.activeSelf);
            Click("Min Level 5");
            Click("Create BioDome");
            Assert.Equal("Garage", Scene());
            Assert.Matches(@"^Room \d{4}$", MainMenu.chosenRoomName);
            Assert.True(MainMenu.pIsHost);
            Assert.Equal(5, MainMenu.chosenRoomMinLevel);
            Assert.Equal("BioDome", Game.chosenMapName);
            Click("Play Map");
            Assert.Equal("BioDome", Scene());
            Assert.Equal(0, Game.curMapLevelNum);
        }

        [Fact]
        public void LeadersAndNews_ShowRowsWithRankXPLevelFlag_AndTheNewsText()
        {
            // Two flag sprites are registered as resources; the QQ account and the guest both get
            // the Flags/XX sprite.
            StartServer();
            Sprite fr = Sprite.Create(new Texture2D(16, 11), new Rect(0, 0, 16, 11), Vector2.zero), xx = Sprite.Create(new Texture2D(16, 11), new Rect(0, 0, 16, 11), Vector2.zero);
            Host.SetResource("Flags/FR", fr);
            Host.SetResource("Flags/XX", xx);
            Account("ace", "pw123", "Ace", xp: 12345678, country: "FR");
            Account("rook", "pw123", "Rook", xp: 10000, country: "QQ");
            Lobby();
            Click("Leaders");
            Host.RunSeconds(0.5f);
            Assert.True(SplashUI.s.panel_leaders.activeSelf);
            Transform[] rows = SplashUI.s.leaderBtnsParentTF.Cast<Transform>().ToArray();
            // XP shows at a tenth of the stored value with separators, 12345678 as 1,234,567 and
            // 10000 as 1,000; the guest comes third.
            Assert.Equal(new[] { "1 Ace 1,234,567 35", "2 Rook 1,000 1", "3 Guest 1 0 0" },
                rows.Select(r => T(r, "Text_Rank") + " " + T(r, "Text_Name") + " " + T(r, "Text_XP") + " " + T(r, "Text_Level")));
            Assert.Equal(new[] { fr, xx, xx }, rows.Select(r => r.Find("Image_Flag").GetComponent<Image>().sprite));
            // A second Leaders click rebuilds the list without duplicating rows, so there are
            // still 3.
            Click("Leaders");
            Host.RunSeconds(0.5f);
            Assert.Equal(3, SplashUI.s.leaderBtnsParentTF.childCount);

            Click("News");
            Host.Frame();
            Assert.False(SplashUI.s.panel_leaders.activeSelf);
            Assert.True(SplashUI.s.panel_news.activeSelf);
            // The news panel holds news.txt trimmed; once the server stops, the next News click
            // ends with the cannot-connect message.
            Assert.Equal(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "news.txt")).Trim(), SplashUI.s.newsText.text);
            server.Stop();
            Click("News");
            Host.Frame();
            Assert.EndsWith("(Sorry)\n Cannot connect at this time.\nPlease try again later.", SplashUI.s.newsText.text);
            NoErrors();
        }

        // Upgrade buttons (IMGUI, no labels) of stat i, by screen point; the next frame redraws the labels.
        static bool Minus(int stat) { return At(365, 155 + 40 * (stat - 1)); }
        static bool Plus(int stat) { return At(395, 155 + 40 * (stat - 1)); }
        /// <summary>
        /// At returns whether the point hit a button; stat 1 sits at y 155 and each later stat 40
        /// lower, so stat 3 is at y 235.
        /// </summary>
        static bool At(float x, float y) { bool b = Host.ClickAt(x, y); Host.RunFrames(2); return b; }

        [Fact]
        public void Garage_BuysAndSellsUpgradesWithinTheBucks_ShowsTheCarsName()
        {
            Lobby();
            Click("Garage");
            Host.Frame();
            Assert.Equal("Garage", Scene());
            // Upgrade levels are read from PlayerPrefs under formLogin + ".0." + the stat number.
            string key = phpLogin.formLogin + ".0.";
            Assert.Contains("Zalritor Rover", Screen());
            Assert.Contains("$500", Screen());
            // Stat 1 starts at level 0, so there is no minus button; from $500, one level of stat
            // 1 and two of stat 2 leave $450.
            Assert.False(Minus(1));
            Assert.True(Plus(1));
            Assert.True(Plus(2));
            Assert.True(Plus(2));
            Assert.Equal(1, PlayerPrefs.GetInt(key + "1"));
            Assert.Equal(2, PlayerPrefs.GetInt(key + "2"));
            Assert.Equal(450, phpLogin.curMotorBucks);
            Assert.Contains("$450", Screen());
            // selling gives back what the level cost
            Assert.True(Minus(2));
            Assert.Equal(1, PlayerPrefs.GetInt(key + "2"));
            Assert.Equal(480, phpLogin.curMotorBucks);
            // From $480, buying levels 2, 3 and 4 of stat 2 spends 250 and leaves $230.
            Assert.True(Plus(2));
            Assert.True(Plus(2));
            Assert.True(Plus(2));
            Assert.Equal(230, phpLogin.curMotorBucks);
            // the next level costs $310: no plus button
            Assert.Contains("$310", Screen());
            // $230 is below the $310 the next level costs, so the click hits nothing and the level
            // stays 4.
            Assert.False(Plus(2));
            Assert.Equal(4, PlayerPrefs.GetInt(key + "2"));

            // A stat set to maxUpgradeLevelPerStat directly in PlayerPrefs shows Maxed even with
            // ample money and loses only its plus button; selling refunds costForUpgrade(max - 1).
            PlayerPrefs.SetInt(key + "3", Game.maxUpgradeLevelPerStat);
            phpLogin.curMotorBucks = 100000;
            Host.Frame();
            Assert.Contains("Maxed", Screen());
            Assert.False(Plus(3));
            Assert.True(Minus(3));
            Assert.Equal(100000 + Game.costForUpgrade(Game.maxUpgradeLevelPerStat - 1), phpLogin.curMotorBucks);
            NoErrors();
        }

        [Fact]
        public void ProfileTab_StoresARandomAvatarOnce_AndLoadsProfile()
        {
            Lobby();
            Click("Profile");
            Host.Frame();
            Assert.Equal("Profile", Scene());
            // The first visit stores a random avatar string with one digit per part, and the
            // profile scene sets chosenMapName to Splash.
            string config = PlayerPrefs.GetString(MTAvatar.prefName);
            Assert.Matches(@"^skin=\d,hair=\d,eyes=\d,mouth=\d,shirt=\d,pants=\d,shoes=\d$", config);
            Assert.Equal("Splash", Game.chosenMapName);
            Click("Back");
            Host.Frame();
            Assert.True(SplashUI.s.panel_lobby.activeSelf);
            Assert.False(SplashUI.s.panel_createRoom.activeSelf);
            // A second visit keeps the stored avatar string unchanged.
            Click("Profile");
            Host.Frame();
            Assert.Equal(config, PlayerPrefs.GetString(MTAvatar.prefName));
            NoErrors();
        }
    }
}
