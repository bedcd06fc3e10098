/*
 * Drives the single-player BioDome map through the host to check rounds, driving, turbo, water,
 * respawns, getting in and out of the car, and capture the flag. MapTestBase resets the in-game
 * statics that GameTestBase leaves alone and supplies the helpers. Play starts the map as single
 * player and returns the client's car, and Bot adds a car with a BotBrain as a bot player. Place
 * moves a car and stops it, while Text and Fireworks read the HUD and the base effects. Each test
 * starts from Play or from the splash menu, then holds keys and runs frames or seconds while
 * asserting on game state, car and logs.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zalritor.Example;

namespace Zalritor.Tests
{
    // In-game statics and the map helpers shared by the in-game tests.
    public abstract class MapTestBase : GameTestBase
    {
        /// <summary>
        /// Static, so bot ids keep rising across all tests in a run instead of starting again at
        /// 100.
        /// </summary>
        static int botIds = 100;

        protected MapTestBase()
        {
            Game.totalTimePerRound = 480;
            Game.rankCount = 0;
            Game.chosenPhase = 1;
            Game.paths = null;
            Game.waterY = -999999;
            CarCam.viewModeCockpit = CarCam.insideUnderwaterTunnel = false;
            Lake.lakes = null;
            Victim.cID = 1;
        }

        protected static Game G { get { return Game.s; } }
        protected static Player Client { get { return Game.s.client; } }

        // Single Player as MainMenuControler.startSingleplayerGame sets it, then the map.
        protected static mgCar Play(string scene = "BioDome")
        {
            Game.returnToLobbyState = "offline";
            Game.isSinglePlayer = Game.upgradesEnabled = true;
            Host.LoadScene(scene);
            // Two frames run before drivingCar is read, so the map's start-up has happened.
            Host.RunFrames(2);
            return Game.s.client.drivingCar;
        }

        // A bot in the example's car (its Player added as a bot's would be), optionally with a Nametag.
        protected static mgCar Bot(string team, Vector3 pos, float yaw = 0, bool nametag = false)
        {
            GameObject g = Scenes.PlayerCar(pos);
            g.name = "Bot-" + team;
            // Untagged, so a lookup by the Player tag, as in the round test, finds the client's
            // car and not this one.
            g.tag = "Untagged";
            g.transform.rotation = Quaternion.Euler(0, yaw, 0);
            g.AddComponent<BotBrain>();
            g.SetActive(true);
            Player p = g.AddComponent<Player>();
            if (nametag)
                g.AddComponent<Nametag>();
            // The same id is passed twice and then advanced, so every bot added in a run gets its
            // own id.
            p.init(false, botIds, botIds, 0, true);
            botIds++;
            p.assignTeam(team);
            return g.GetComponent<mgCar>();
        }

        protected static void Place(PlayerEntity e, Vector3 pos, float yaw = 0)
        {
            e.transform.position = pos;
            e.transform.rotation = Quaternion.Euler(0, yaw, 0);
            // Velocities are zeroed so the car does not carry its old motion to the new place.
            e.rb.velocity = e.rb.angularVelocity = Vector3.zero;
        }

        protected static string Text(string name) { return GameObject.Find(name).GetComponent<UnityEngine.UI.Text>().text; }

        protected static bool Fireworks(string team)
        {
            // GameObject.Find returns null when no active object has that name, and reading
            // transform then throws.
            return GameObject.Find("BaseTeam-" + team).transform.Find("Fireworks").GetComponent<FinishBox>().isActive;
        }
    }

    // The single-player map and its rounds, driving, capture the flag.
    public class GameTests : MapTestBase
    {
        [Fact]
        public void SinglePlayer_FromTheMenu_PlaysARoundToResults_AndContinues()
        {
            // A 3-second round, so it ends inside the 4-second wait below.
            Game.totalTimePerRound = 3;
            LoadSplash();
            Click("Single Player");
            Click("Play Map");
            Until(() => SceneManager.GetActiveScene().name == "BioDome" && G && G.gameState == GameState.Battle, 3, "the map");
            Assert.True(Game.isSinglePlayer);
            Assert.Same(GameObject.FindGameObjectWithTag("Player"), Client.gameObject);
            Assert.True(Client.isClient && Client.isInCar && Client.teamName == "blue");
            Assert.Equal(0, Client.cFreezeMode);
            Assert.Contains("txtClock: 00:0", Screen());

            Assert.Contains("BlueKills: 0\nRedKills: 0\nBlueFlags: 0\nRedFlags: 0", Screen());
            // One red kill against none for blue makes red the winner on kills when the clock runs
            // out.
            G.addTeamKill(TeamName.Red);
            Assert.Equal("1", Text("RedKills"));
            Until(() => G.gameState == GameState.Results, 4, "the round's end");
            Assert.Equal("RED Won most Kills! (x2 XP)", G.resultsMsg);
            Assert.True(Fireworks("red"));
            Assert.False(Fireworks("blue"));
            Assert.Contains("MoreGamesTxt: Round Over - more games at sponsor.example", Screen());
            Assert.Contains("SINGLEPLAYER: igoring countdown, waiting for player continue", Host.Logs);
            // frozen, and the round waits for the player
            Vector3 at = Client.drivingCar.transform.position;
            Host.HoldKey(KeyCode.W);
            // Twelve seconds is far past any countdown, yet the state must still be Results and
            // the car must have moved less than 0.5 with W held.
            Host.RunSeconds(12);
            Assert.Equal(GameState.Results, G.gameState);
            Assert.True((Client.drivingCar.transform.position - at).magnitude < 0.5f);

            // Continue starts a new battle with the kills reset and the 3-second clock reading
            // 00:02 after two frames; with W still held, the car then gets more than 3 away within
            // a second.
            Click("Continue");
            Host.RunFrames(2);
            Assert.Equal(GameState.Battle, G.gameState);
            Assert.Equal("0", Text("RedKills"));
            Assert.Contains("txtClock: 00:02", Screen());
            Host.RunSeconds(1);
            Assert.True((Client.drivingCar.transform.position - at).magnitude > 3);
            NoErrors();
        }

        /// <summary>
        /// Flags are checked before kills: blue's 1 to 0 flags win despite 0 to 5 kills; with flags
        /// level at 1, red wins on kills; with flags and kills both level, the round is a tie. The
        /// client plays for blue, so only the first row doubles its XP, from 16 to 32.
        /// </summary>
        [Theory]
        [InlineData(1, 0, 0, 5, "Team BLUE Wins! (x2 XP)", "blue", 32)]
        [InlineData(1, 1, 0, 2, "RED Won most Kills! (x2 XP)", "red", 16)]
        [InlineData(0, 0, 3, 3, "It's a TIE!", "", 16)]
        public void Results_WinnerByFlagsThenKills_DoublesTheWinnersXP(int blueFlags, int redFlags, int blueKills, int redKills, string msg, string winner, int xp)
        {
            Play();
            Client.flagsWon = 1;
            G.teamBlueFlags = blueFlags;
            G.teamRedFlags = redFlags;
            G.teamBlueKills = blueKills;
            G.teamRedKills = redKills;
            // endRound is called directly, and one frame lets the results take effect.
            G.endRound();
            Host.Frame();
            Assert.Equal(msg, G.resultsMsg);
            Assert.Equal(winner, G.winningTeam);
            Assert.Equal(winner == "blue", Fireworks("blue"));
            Assert.Equal(winner == "red", Fireworks("red"));
            // Single player keeps XP in PlayerPrefs, so the saved value is read from there.
            Assert.Equal(xp, PlayerPrefs.GetInt("xp"));
        }

        [Fact]
        public void Drive_ThrottleSteerTurboJump_AndCrashDamage()
        {
            mgCar car = Play();
            Host.HoldKey(KeyCode.W);
            Host.RunSeconds(2);
            Assert.True(car.transform.position.z > -300 && car.curSpeed > 20, "drives forward");
            float speed = car.curSpeed;
            Host.HoldKey(KeyCode.LeftShift);
            Host.RunSeconds(2);
            // Juice burns at about 25 per second, emptying in 4 s in the next test, so 2 s leaves
            // about 50, under 60; turbo must also add more than 8 speed.
            Assert.True(car.turboActive && car.turboJuice < 60 && car.curSpeed > speed + 8, "turbo");
            Host.ReleaseKey(KeyCode.LeftShift);
            Host.HoldKey(KeyCode.D);
            Host.RunSeconds(1);
            float yaw = car.transform.eulerAngles.y;
            // In Unity, yaw grows clockwise seen from above, so 20 to 180 degrees means the car
            // turned right.
            Assert.True(yaw > 20 && yaw < 180, "steers right: " + yaw);
            Host.ReleaseKey(KeyCode.D);
            Host.HoldKey(KeyCode.Space);
            Host.RunFrames(20);
            // Twenty frames of Space must lift the car above 2 with no wheel touching the ground.
            Assert.True(car.transform.position.y > 2 && car.wheelsOnGround == 0, "jumps");
            Host.ReleaseKey(KeyCode.Space);

            // z 460 lies just before a wall below z 500, so the car, still moving, hits it.
            Place(car, new Vector3(0, 1, 460));
            Until(() => car.health < 100, 5, "the crash");
            // impact speed x 0.25 / (4 wheels down + 1)
            Assert.Equal(100 - car.curSpeed * 0.25f / 5, car.health, 1);
            Host.Frame();
            Assert.True(car.transform.position.z < 500 && car.curSpeed < 5, "stopped by the wall");

            // a vehicle built bare, with no Rigidbody yet and no Body child
            mgCar bare = new GameObject("Bare").AddComponent<mgCar>();
            // init on a bare object must give a Rigidbody of mass 100 and leave cockpit null,
            // without logging errors.
            bare.init();
            Assert.Equal(100, bare.rb.mass);
            Assert.Null(bare.cockpit);
            NoErrors();
        }

        [Fact]
        public void TurboJuice_BurnsWhileOn_RestartsOnlyAbove20_RechargesWhenOff_SuperTurboBurnsDouble()
        {
            mgCar car = Play();
            Host.HoldKey(KeyCode.W);
            Host.HoldKey(KeyCode.LeftShift);
            Host.Frame();
            float t0 = Time.time;
            Until(() => car.turboJuice <= 0, 6, "empty turbo");
            // Full juice lasts about 4 s with turbo held, so it burns near 25 per second; the
            // range allows 0.2 s either way for frame steps.
            Assert.InRange(Time.time - t0, 3.8f, 4.2f);
            Assert.False(car.turboActive);
            Host.Frame();
            // Once empty, turbo stays off while the key is still held, and the juice starts
            // refilling.
            Assert.True(car.turboJuice > 0 && !car.turboActive, "recharging while the key is held");
            Until(() => car.turboActive, 3, "turbo back on");
            // Turbo comes back by itself once juice passes 20, so it is caught between 20 and
            // 21.5.
            Assert.InRange(car.turboJuice, 20, 21.5f);
            Host.ReleaseKey(KeyCode.LeftShift);
            Host.Frame();
            float juice = car.turboJuice;
            Host.RunSeconds(1);
            // With turbo off, juice refills 10 per second: juice + 10 after 1 s, compared to the
            // nearest whole number.
            Assert.Equal(juice + 10, car.turboJuice, 0);

            // a speed decal: a super turbo from full juice, twice the burn, over below 20
            GameObject decal = new GameObject("Decal_Speed");
            decal.AddComponent<BoxCollider>().isTrigger = true;
            // The trigger is placed 8 ahead along the car's facing, and W is still held, so the
            // car drives into it.
            decal.transform.position = car.transform.position + car.transform.forward * 8;
            Until(() => car.superTurboActive, 2, "the decal");
            Host.RunSeconds(1);
            // At double burn, 2 x 25 per second, full juice falls to about 50 after 1 s.
            Assert.InRange(car.turboJuice, 48, 52);
            Until(() => !car.superTurboActive, 2, "the end of the super turbo");
            // The super turbo ends once juice drops below 20, and plain turbo stays on afterwards.
            Assert.InRange(car.turboJuice, 19, 20);
            Assert.True(car.turboActive);
            NoErrors();
        }

        [Fact]
        public void Water_FloatsAtRest_DamageGrowsWithSpeed_Drowns_SplashesOnlyFalling()
        {
            mgCar car = Play();
            car.fx_splash = Host.CreatePrefab("Splash");
            // afloat on the lake (surface y -2) where the lift holds it
            Place(car, new Vector3(200, -2.25f, 0));
            // After 1 s at rest the car must float, stay active and lose less than 1 health; no
            // splash appears because it was placed, not dropped.
            Host.RunSeconds(1);
            Assert.True(car.isFloating && car.isActive);
            Assert.True(car.health > 99, "at rest: " + car.health);
            Assert.Null(GameObject.Find("Splash(Clone)"));
            Host.HoldKey(KeyCode.W);
            Until(() => !car.isActive, 1, "drowning");
            Assert.Contains("Drowned!", Screen());
            Host.ReleaseKey(KeyCode.W);
            // The respawn after drowning restores full health.
            Until(() => car.isActive, 5, "the respawn");
            Assert.Equal(100, car.health);

            Place(car, new Vector3(200, 0, 0));
            // A 15 per second drop from y 0 onto the surface at -2 is the fall that must make a
            // splash, unlike the gentle placement above.
            car.rb.velocity = new Vector3(0, -15, 0);
            Until(() => car.cOnWater > 0, 1, "the fall into the lake");
            Assert.NotNull(GameObject.Find("Splash(Clone)"));
            NoErrors();
        }

        [Fact]
        public void Respawn_AfterTheDelay_AtTheNearestSpawnBeyond100_NeverThePreviousOne()
        {
            mgCar car = Play();
            // spawns 1, 2 at z -300 (x -30, 30) are too near; 3 (x -30) is nearer than 4 (x 30)
            Vector3[] expected = { new Vector3(-30, 16, 300), new Vector3(30, 16, 300) };
            foreach (Vector3 spawn in expected)
            {
                Place(car, new Vector3(-5, 0.8f, -320));
                // -200 is more than the full 100 health, so the car dies at once, and the car and
                // player both go inactive.
                car.addHealth(-200, InjuryCause.Suicide);
                Assert.False(car.isActive || Client.isActive);
                float t0 = Time.time;
                Until(() => car.isActive, 5, "the respawn");
                Assert.Equal(Game.respawnDelay, Time.time - t0, 1);
                Vector3 p = car.transform.position;
                // x may land within 10 of the spawn point, y within 0.5, and z must match exactly;
                // the car faces yaw 180.
                Assert.True(Mathf.Abs(p.x - spawn.x) <= 10 && Mathf.Abs(p.y - spawn.y) < 0.5f && p.z == spawn.z, "at " + p);
                Assert.Equal(180, car.transform.eulerAngles.y, 1);
                Assert.True(Client.isActive && car.health == 100 && car.turboJuice == 100);
            }
            NoErrors();
        }

        [Fact]
        public void ExitAndEnterCar_OnlyWhenAllowed_TheEmptyCarDoesNotDrive()
        {
            mgCar car = Play();
            NetCar net = car.GetComponent<NetCar>();
            G.exitCar();
            // canExitCar starts false, so exitCar only logs and the client stays in the car.
            Assert.Contains("NOT player.canExitCar, ABORT", Host.Logs);
            Assert.True(Client.isInCar);

            Client.canExitCar = true;
            G.exitCar();
            // Leaving clears both sides of the link: the client's drivingCar, the car's player and
            // NetCar.occupied.
            Assert.False(Client.isInCar || net.occupied);
            Assert.Null(Client.drivingCar);
            Assert.Null(car.player);
            float z = car.transform.position.z;
            Host.HoldKey(KeyCode.W);
            Host.RunSeconds(1);
            // W held with nobody inside must not move the car; z stays the same to one decimal.
            Assert.Equal(z, car.transform.position.z, 1);

            G.enterCar(car);
            Assert.True(Client.isInCar && net.occupied);
            Assert.Same(car, Client.drivingCar);
            Host.RunSeconds(1);
            // Back in the car, the W that is still held drives it above 10 within a second.
            Assert.True(car.curSpeed > 10);
            NoErrors();
        }

        [Fact]
        public void CaptureTheFlag_GrabCarryDropOnDeath_ABotsCaptureScores()
        {
            mgCar car = Play();
            // z 340 is just short of the red flag's home at z 360, so driving forward grabs the
            // flag.
            Place(car, new Vector3(0, 0.8f, 340));
            Host.HoldKey(KeyCode.W);
            Until(() => car.flagAttached, 2, "the red flag");
            Assert.Same(G.flagRed, car.flagAttached);
            Assert.Same(car, G.getTeamFlagger("red"));
            Host.RunFrames(10);
            // The carried flag follows the car, 3 above it.
            Assert.Equal(car.transform.position + Vector3.up * 3, G.flagRed.transform.position);
            Host.ReleaseKey(KeyCode.W);
            // Dying while carrying the flag returns it to its home at (0, 1, 360) and marks the
            // player killedHoldingFlag.
            car.addHealth(-200, InjuryCause.Projectile);
            Assert.Null(car.flagAttached);
            Assert.True(Client.killedHoldingFlag);
            Assert.Equal(new Vector3(0, 1, 360), G.flagRed.transform.position);

            // The red bot starts at z -330 facing 180, near the blue flag's home at -360, which it
            // must reach within 4 s.
            mgCar bot = Bot("red", new Vector3(0, 0.8f, -330), 180);
            // each car's "ColorMe" body is tinted with its team's colour
            Assert.Equal(new Color(0.5f, 0.5f, 0.9f), car.transform.Find("Body").GetComponent<MeshRenderer>().sharedMaterial.color);
            Assert.Equal(new Color(0.9f, 0.5f, 0.5f), bot.transform.Find("Body").GetComponent<MeshRenderer>().sharedMaterial.color);
            Until(() => bot.flagAttached, 4, "the bot's grab");
            Assert.Same(G.flagBlue, bot.flagAttached);
            // Moving the bot to z 325, by the red side, is what lets its capture count.
            Place(bot, new Vector3(0, 0.8f, 325));
            Until(() => G.teamRedFlags == 1, 3, "the bot's capture");
            // The capture sets FlagCaptured, credits the bot, returns the blue flag to z -360, and
            // play goes back to Battle within 2 s.
            Assert.Equal(GameState.FlagCaptured, G.gameState);
            Assert.Equal(1, bot.player.flagsWon);
            Assert.Null(bot.flagAttached);
            Assert.Equal(new Vector3(0, 1, -360), G.flagBlue.transform.position);
            Until(() => G.gameState == GameState.Battle, 2, "the next battle");
            Assert.Equal("1", Text("RedFlags"));
            NoErrors();
        }

        [Fact]
        public void CaptureTheFlag_GrabOnlyInBattle_DroppedAtRoundEnd_ClientCaptureOnlineOnly()
        {
            mgCar car = Play();
            Place(car, new Vector3(0, 0.8f, 340));
            Host.HoldKey(KeyCode.W);
            Until(() => car.flagAttached, 2, "the red flag");
            // offline the client's capture is still a TODO
            Place(car, new Vector3(0, 0.8f, -330), 180);
            Until(() => Host.Logs.Contains("TODO:  Need flagWon implementation for single player!"), 2, "the home base");
            Assert.Equal(0, G.teamBlueFlags);
            Assert.Same(G.flagRed, car.flagAttached);

            // Ending the round returns the carried flag home; touching it again afterwards does
            // nothing, because grabs only count during Battle.
            G.endRound();
            Host.Frame();
            Assert.Null(car.flagAttached);
            Assert.Equal(new Vector3(0, 1, 360), G.flagRed.transform.position);
            Place(car, new Vector3(0, 0.8f, 360));
            Host.RunFrames(3);
            Assert.Null(car.flagAttached);
            Assert.Contains("IGNORING grabFlag:  because g.gameState!=GameState.Battle!", Host.Logs);

            // online the client's grab and capture go through its mgNetPlayer
            Game.isSinglePlayer = false;
            // Clearing isSinglePlayer and giving the client an mgNetPlayer sends grabs and
            // captures down the online path; Continue starts the next battle first.
            Client.netPlayer = car.gameObject.AddComponent<mgNetPlayer>();
            Click("Continue");
            Place(car, new Vector3(0, 0.8f, 340));
            Until(() => car.flagAttached, 2, "the red flag again");
            Assert.Contains("Guest grabbed the red flag", Host.Logs);
            Place(car, new Vector3(0, 0.8f, -330), 180);
            // Online, the capture at the blue home base counts for blue and for the client.
            Until(() => G.teamBlueFlags == 1, 2, "the client's capture");
            Assert.Equal(GameState.FlagCaptured, G.gameState);
            Assert.Equal(1, Client.flagsWon);
            Assert.Null(car.flagAttached);
            NoErrors();
        }
    }
}
