/*
 * Builds test maps on top of the example's BioDome map, adding paths, triggers, a carrier, a jet
 * or rescue victims before the first frame, then drives the player by placement, keys and mouse
 * while asserting on positions, logs and the Screen text dump. Scene registers a builder that runs
 * Scenes.Map and then the test's extra setup, and Play loads it and returns the mgCar the test
 * drives. Objects whose components need fields set are built inactive and switched on last, so
 * their components start with the finished setup.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Zalritor.Example;
using Object = UnityEngine.Object;

namespace Zalritor.Tests
{
    // Jets, races, rescues and the HUD and world parts, in the example's map
    // with the parts each needs built in.
    public class WorldTests : MapTestBase
    {
        // The example's map with more built in before its first frame, as the scene file would hold it.
        static void Scene(string name, Action extra)
        {
            // The builder runs when Play loads the scene, so locals it assigns, such as near and
            // far in the rescue test, are only set after that.
            Host.RegisterScene(name, () => { Scenes.Map("BioDome"); extra(); });
        }

        static GameObject Obj(string name, Vector3 pos, Transform parent = null)
        {
            GameObject g = new GameObject(name);
            // With worldPositionStays false, pos is local to the parent, or a world position when
            // the parent is null.
            g.transform.SetParent(parent, false);
            g.transform.localPosition = pos;
            return g;
        }

        static GameObject Trigger(string name, Vector3 pos, Vector3 size)
        {
            GameObject g = Obj(name, pos);
            // A trigger box at a world position; only its size and trigger flag are set.
            BoxCollider b = g.AddComponent<BoxCollider>();
            b.size = size;
            b.isTrigger = true;
            return g;
        }

        [Fact]
        public void Race_PathProgress_LapsOnlyPastHalfThePath_FinishLine_TODOs()
        {
            // 8 points round a circle of radius 60, the finish box at the first
            Vector3[] pts = Enumerable.Range(0, 8).Select(i => new Vector3(Mathf.Sin(i * Mathf.PI / 4) * 60, 0.8f, -150 - Mathf.Cos(i * Mathf.PI / 4) * 60)).ToArray();
            // Point i sits at i * 45 degrees round the centre (0, 0.8, -150), so pts[0] is (0,
            // 0.8, -210) and pts[4] is (0, 0.8, -90).
            Scene("Race", () =>
            {
                Game.playMode = PlayMode.Race;
                Object.Destroy(GameObject.Find("spawns"));
                GameObject path = Obj("Path", Vector3.zero);
                // The path stays inactive until all 8 Point children exist, so Paths starts with
                // every point; the assertion after Play checks they come through in order.
                path.SetActive(false);
                foreach (Vector3 p in pts)
                    Obj("Point", p, path.transform);
                path.AddComponent<Paths>();
                path.SetActive(true);
                Trigger("FinishBox", pts[0], new Vector3(20, 6, 4));
            });
            mgCar car = Play("Race");
            G.totalLaps = 2;
            Assert.Equal(pts, Game.paths.points.Cast<Point>().Select(p => p.position));
            // drive visits points from..to, 5 to the right of each, calls updatePathPos and runs a
            // frame; index 8 wraps back to pts[0].
            Action<int, int> drive = (from, to) =>
            {
                for (int i = from; i <= to; i++)
                {
                    Place(car, pts[i % 8] + Vector3.right * 5);
                    car.updatePathPos();
                    Host.Frame();
                }
            };
            // finish puts the car on pts[0], inside the finish box, for two frames.
            Action finish = () => { Place(car, pts[0]); Host.RunFrames(2); };

            // Three of eight points is less than half the path, so crossing the finish line still
            // reads Lap 0.
            drive(1, 3);
            finish();
            Assert.Contains("infoTxt(Clone): Lap 0 of 2", Screen());
            // Points 4 to 8 close the circle and log NEW LAP!; the following finish counts lap 1.
            drive(4, 8);
            Assert.Contains("NEW LAP!", Host.Logs);
            finish();
            Assert.Contains("PlayerCar (UnityEngine.GameObject): newLap: 1", Host.Logs);
            Assert.Contains("infoTxt(Clone): Lap 1 of 2", Screen());
            // A further full circle reaches the last of the two laps.
            drive(1, 8);
            finish();
            Assert.Contains("infoTxt(Clone): Final Lap!", Screen());

            // far from the path: wrong way; the respawn in a race is the TODO resetToTrack
            G.StartRace();
            Assert.Contains("TODO: StartRace()", Host.Logs);
            // With the state set to Race, a car far from every point turns inactive with WRONG WAY
            // and is active again within 5, logging resetToTrack.
            G.StartCoroutine(G.setGameState(GameState.Race));
            Place(car, new Vector3(300, 0.8f, 200));
            car.updatePathPos();
            Assert.False(car.isActive);
            Assert.Contains("infoTxt(Clone): WRONG WAY!", Screen());
            Until(() => car.isActive, 5, "the respawn");
            Assert.Contains("TODO:resetToTrack", Host.Logs);

            // The third crossing ends the race: FinishRace, rank 1 and 1000 xp stored in
            // PlayerPrefs.
            drive(1, 8);
            finish();
            Assert.Equal(GameState.FinishRace, G.gameState);
            Assert.Equal(1, car.rankWon);
            Assert.Equal(1000, PlayerPrefs.GetInt("xp"));
            // Holding W for a second after the finish leaves the car at the finish line's z to the
            // nearest unit.
            Host.HoldKey(KeyCode.W);
            Host.RunSeconds(1);
            Assert.Equal(pts[0].z, car.transform.position.z, 0);
            NoErrors();
        }

        [Fact]
        public void Jet_StartsOnTheCarrierRunway_TakesOff_ClimbsAndBanksByMouse_HeightLimit()
        {
            Scene("Jet", () =>
            {
                // The map's car loses its Player tag and is switched off, leaving the jet as the
                // only object tagged Player.
                GameObject car = GameObject.Find("PlayerCar");
                car.tag = "Untagged";
                car.SetActive(false);
                // the blue carrier: a 100 long deck with the jets' spawn point at its stern
                Transform carrier = GameObject.Find("BaseTeam-blue").transform;
                // spawnPos is local to the carrier; the jet is expected to start at (60, 1.5,
                // -460).
                Obj("spawnPos", new Vector3(60, 1.5f, -110), carrier);
                // The deck is placed in world space, spanning z -470 to -370, kept inactive while
                // AircraftCarrier gets its team, then moved under the carrier keeping its world
                // position.
                GameObject deck = Trigger("Deck", new Vector3(60, 2, -420), new Vector3(20, 4, 100));
                deck.SetActive(false);
                deck.transform.SetParent(carrier, true);
                deck.AddComponent<AircraftCarrier>().teamName = TeamName.Blue;
                deck.SetActive(true);

                // The jet is built inactive so mgCar starts with carType Jet, its net sphere and
                // an empty passenger list already set.
                GameObject jet = Obj("Jet", new Vector3(0, 1.5f, -300));
                jet.SetActive(false);
                jet.tag = "Player";
                jet.AddComponent<Rigidbody>().mass = 100;
                jet.AddComponent<BoxCollider>().size = new Vector3(6, 1, 6);
                Obj("TurboFX", Vector3.zero, Obj("Body", Vector3.zero, jet.transform).transform);
                SphereCollider net = Obj("NetSphere", Vector3.zero, jet.transform).AddComponent<SphereCollider>();
                net.isTrigger = true;
                jet.AddComponent<CarSound>();
                jet.AddComponent<NetCar>();
                jet.AddComponent<JetParams>();
                mgCar m = jet.AddComponent<mgCar>();
                m.carType = CarType.Jet;
                m.throttleCoef = 30;
                m.netSphereCol = net;
                m.passengers = new System.Collections.Generic.List<Player>();
                jet.SetActive(true);
            });
            // The mouse starts off to one side, yet on the runway the jet holds identity rotation
            // at full throttle with turbo.
            Host.MoveMouse(1000, 360);
            mgCar jet = Play("Jet");
            Assert.True((jet.transform.position - new Vector3(60, 1.5f, -460)).magnitude < 0.1f, "at the carrier's spawnPos");
            Host.RunSeconds(1);
            Assert.True(jet.jetParams.isOnRunway && jet.throttle == 1 && jet.turboActive);
            Assert.Equal(Quaternion.identity, jet.transform.rotation);
            Assert.True(jet.rb.velocity.z > 15 && Mathf.Abs(jet.rb.velocity.y) < 0.2f);

            // Moving the mouse down lifts the jet off; leaving the runway at z about -370 matches
            // the deck's far end.
            Host.MoveMouse(640, 700);
            Until(() => !jet.jetParams.isOnRunway, 3, "the take-off");
            Assert.InRange(jet.transform.position.z, -372, -368);
            Until(() => jet.transform.position.y > 15, 5, "the climb");
            // A move to the right of the pull-up point must turn the heading by more than 10
            // degrees in 1.5 s.
            Host.MoveMouse(700, 360);
            float yaw = jet.transform.eulerAngles.y;
            Host.RunSeconds(1.5f);
            Assert.True(jet.transform.eulerAngles.y > yaw + 10, "banks right");
            Host.MoveMouse(640, 700);
            // The limit is set 10 above the current height while the jet still climbs; over 360
            // frames it overshoots by 5 to 20 and ends below limit + 5.
            G.jetHeightLimit = jet.transform.position.y + 10;
            // still climbing hard, pulled back under the limit within seconds
            float peak = 0;
            for (int k = 0; k < 360; k++)
            {
                Host.Frame();
                peak = Mathf.Max(peak, jet.transform.position.y);
            }
            Assert.InRange(peak, G.jetHeightLimit + 5, G.jetHeightLimit + 20);
            Assert.True(jet.transform.position.y < G.jetHeightLimit + 5);
            NoErrors();
        }

        /// <summary>
        /// Built inactive so Victim starts with its ouch clips; the rigidbody mass of 1 is what a
        /// carrying car gains.
        /// </summary>
        static Victim MakeVictim(Vector3 pos)
        {
            GameObject v = Obj("Victim", pos);
            v.SetActive(false);
            v.AddComponent<Rigidbody>().mass = 1;
            v.AddComponent<BoxCollider>().size = new Vector3(0.6f, 1.6f, 0.6f);
            v.AddComponent<AudioSource>();
            v.AddComponent<PlayerEntity>();
            Victim victim = v.AddComponent<Victim>();
            victim.ouchClips = new[] { new AudioClip() };
            v.SetActive(true);
            return victim;
        }

        [Fact]
        public void Rescue_VictimsGoHomeOrToTheSavior_RideInTheHold_ChangeToTheEscapeVehicle()
        {
            Victim near = null, far = null;
            // Setup: a barn as victim home with a Goal trigger and an Entrance, a hold zone on the
            // player's car, two victims, and an escape trigger spanning z -205 to -195.
            Scene("Defend", () =>
            {
                Game.playMode = PlayMode.Defend;
                GameManagerDefend defend = GameObject.Find("Game").AddComponent<GameManagerDefend>();
                GameObject barn = Obj("Barn", new Vector3(100, 0, -250));
                barn.SetActive(false);
                Trigger("Goal", Vector3.zero, new Vector3(10, 4, 10)).transform.SetParent(barn.transform, false);
                Obj("Entrance", new Vector3(-8, 0, 0), barn.transform);
                defend.victimHomes.Add(barn.AddComponent<Building>());
                barn.SetActive(true);
                mgCar car = GameObject.Find("PlayerCar").GetComponent<mgCar>();
                car.passengerHoldZone = Obj("HoldZone", new Vector3(0, 1.2f, -1.5f), car.transform).transform;
                // victims late in a long session
                Victim.cID = 20;
                near = MakeVictim(new Vector3(8, 1, -312));
                far = MakeVictim(new Vector3(90, 1, -250));
                Trigger("VictimEscapeZone", new Vector3(0, 2, -200), new Vector3(10, 4, 10));
            });
            // near boards within 3 s and the car's mass rises by the victim's 1, to 1001.
            mgCar client = Play("Defend");
            Until(() => client.passengers.Count == 1, 3, "the boarding");
            Assert.Same(near.GetComponent<Player>(), client.passengers[0]);
            Assert.Equal(1001, client.rb.mass);
            Assert.Contains("infoTxtBottom(Clone): Get to the Airport!", Screen());
            // far, with no room aboard, heads for the barn's Goal while the player stays its
            // savior.
            Assert.True(near.speed > 0 && far.speed > 0);
            Assert.Equal("Goal", far.GetComponent<PlayerEntity>().target.name);
            Assert.Same(Client, far.savior);
            // full: no second passenger, none twice
            Assert.False(client.addPassenger(far.GetComponent<Player>()));
            Assert.False(client.addPassenger(near.GetComponent<Player>()));
            // removePassenger of a victim not aboard returns false as well.
            Assert.False(client.removePassenger(far.GetComponent<Player>()));
            // a leap that ends at the full hold leaves the victim colliding again
            far.jumpTowardHoldZone();
            far.enterHoldZone(client.passengerHoldZone);
            Assert.True(far.rb.detectCollisions);

            // A second of driving shows near carried along within 1.5 of the hold zone.
            Host.HoldKey(KeyCode.W);
            Host.RunSeconds(1);
            Host.ReleaseKey(KeyCode.W);
            Assert.True((near.transform.position - client.passengerHoldZone.position).magnitude < 1.5f, "rides in the hold");

            // parked by the escape zone
            mgCar escape = Bot("blue", new Vector3(8, 0.8f, -213));
            // The blue bot becomes an escape vehicle with turbo off and room for 4.
            escape.turboEnabled = false;
            escape.isEscapeVehicle = true;
            escape.maxPassengers = 4;
            escape.passengerHoldZone = Obj("HoldZone", new Vector3(0, 1.2f, -1.5f), escape.transform).transform;
            // The car spends one frame outside the escape zone at z -215, then moves to z -200, so
            // it enters the trigger.
            Place(client, new Vector3(0, 0.8f, -215));
            Host.Frame();
            Place(client, new Vector3(0, 0.8f, -200));
            Host.RunFrames(2);
            // Delivery empties the hold, restores mass 1000 and hands near to the escape vehicle
            // as its savior and only passenger, after which the rescued count reaches 1.
            Assert.Empty(client.passengers);
            Assert.Equal(1000, client.rb.mass);
            Assert.Same(escape.player, near.savior);
            Until(() => GameManagerDefend.s.numVictimsRescued == 1, 5, "the rescue");
            Assert.True(near.isEscaping);
            Assert.Same(near.GetComponent<Player>(), escape.passengers.Single());
            NoErrors();
        }

        [Fact]
        public void Hud_BotNametags_ShownForTeammatesAndBriefly_ForEnemies_InfotagSlotsWithFlagIcons()
        {
            // the red team panel also holds a child without a Text
            Scene("Hud", () => Obj("Header", Vector3.zero, GameObject.Find("PanelRedTeam").transform));
            Play("Hud");
            mgCar red = Bot("red", new Vector3(-5, 0.8f, -290), 0, true);
            mgCar blue = Bot("blue", new Vector3(5, 0.8f, -290), 0, true);
            // Both bots are frozen; after 1.1 s the enemy red tag is blank, the teammate blue tag
            // shows its nickname, each tinted by team and parented to the UI canvas.
            red.startFreezeMode();
            blue.startFreezeMode();
            UnityEngine.UI.Text redName = red.GetComponent<Nametag>().nameText, blueName = blue.GetComponent<Nametag>().nameText;
            Host.RunSeconds(1.1f);
            Assert.Equal("", redName.text);
            Assert.Equal(blue.player.nickname, blueName.text);
            Assert.Equal(new Color(1, 0.5f, 0.3f, 0.8f), redName.color);
            Assert.Equal(new Color(0.3f, 0.5f, 1, 0.8f), blueName.color);
            Assert.Same(G.canvasUI.transform, redName.transform.parent);
            // With the Text-less Header in the red panel, slots Red1 and Blue1 still show
            // nickname, kills, flags and level.
            Assert.Equal(red.player.nickname + "\nK: 0  F: 0  Lvl: 0", Text("Red1"));
            Assert.Equal(blue.player.nickname + "\nK: 0  F: 0  Lvl: 0", Text("Blue1"));

            // showEnemyTag shows the red name at once; 5 s later it is blank again.
            red.GetComponent<Nametag>().showEnemyTag();
            Host.Frame();
            Assert.Equal(red.player.nickname, redName.text);
            Host.RunSeconds(5);
            Assert.Equal("", redName.text);
            // behind the camera no name
            Place(blue, new Vector3(5, 0.8f, -400));
            Host.Frame();
            Assert.Equal("", blueName.text);

            // the red bot carries the blue flag: the icon in its slot
            Place(red, new Vector3(0, 0.8f, -360));
            Until(() => red.flagAttached, 1, "the grab");
            // The flag icon is the slot's first child, active within 2.5 s of the grab.
            Until(() => GameObject.Find("Red1").transform.GetChild(0).gameObject.activeSelf, 2.5f, "the flag icon");
            // Destroying the blue bot clears its slot text and destroys its name Text too, which
            // Unity's bool conversion reports as false.
            Object.Destroy(blue.gameObject);
            Host.Frame();
            Assert.Equal("", Text("Blue1"));
            Assert.False(blueName);
            NoErrors();
        }

        [Fact]
        public void Hud_FlagtagHealthbar_InformShowInfoTxt()
        {
            mgCar car = Play();
            // only the far (red) flag gets its icon
            Assert.Single(Screen().Split('\n'), l => l == "[Image] flagIcon");
            // The car's Healthbar is turned so its right axis points at the camera.
            Transform bar = car.transform.Find("Healthbar");
            Assert.True(Vector3.Dot(bar.right, (Camera.main.transform.position - bar.position).normalized) > 0.99f, "faces the camera");

            // showInfoTxt sets the text now and clears it once the given second has passed.
            G.showInfoTxt("Go!", 1);
            Assert.Equal("Go!", G.infoTxt.text);
            // Two identical inform calls show one line; lastInformMsg empties within 4 s as it
            // fades.
            G.inform("Hello");
            G.inform("Hello");
            Host.Frame();
            Assert.Single(Screen().Split('\n'), l => l == "infoTxt(Clone): Hello");
            Host.RunSeconds(1);
            Assert.Equal("", G.infoTxt.text);
            Until(() => G.lastInformMsg == "", 4, "the inform's fade");
            Assert.DoesNotContain("Hello", Screen());

            // endRound removes the flag icon from the screen.
            G.endRound();
            Host.Frame();
            Assert.DoesNotContain("[Image] flagIcon", Screen());
            NoErrors();
        }

        [Fact]
        public void WorldParts_TrailLODContrailLookUpDebrisTestInfoLake_ConnectingStatus()
        {
            mgCar car = Play();
            Camera cam = Camera.main;
            // A trail 200 from the camera gets its distant settings within 1.1 s: vertex distance
            // 4 and width 3.
            GameObject far = Obj("Trail", cam.transform.position + Vector3.left * 200);
            TrailRenderer tr = far.AddComponent<TrailRenderer>();
            far.AddComponent<TrailRenderLOD>();
            // The contrail on the moving car takes a width of 0.1 times the car's speed.
            GameObject contrail = Obj("Contrail", Vector3.zero, car.transform);
            TrailRenderer ctr = contrail.AddComponent<TrailRenderer>();
            contrail.AddComponent<Contrail>();
            // LookUp turns its object to face straight down.
            Obj("Down", Vector3.zero).AddComponent<LookUp>();
            // TestInfo logs a fixed HitInfo through assignRecentHitInfo and then logs it again,
            // more than 50 times in 1.1 s.
            Obj("Info", Vector3.zero).AddComponent<TestInfo>();
            Host.HoldKey(KeyCode.W);
            Host.RunSeconds(1.1f);
            Assert.Equal(4, tr.minVertexDistance, 1);
            Assert.Equal(3, tr.widthMultiplier, 1);
            Assert.True(ctr.widthMultiplier > 1);
            Assert.Equal(car.curVelocityMag * 0.1f, ctr.widthMultiplier, 3);
            Assert.True(GameObject.Find("Down").transform.forward.y < -0.999f, "looks down");
            Assert.Contains("assignRecentHitInfo: recentHitInfo=HitInfo(pos:(1.00, 1.00, 1.00) vel:(2.00, 2.00, 2.00))", Host.Logs);
            Assert.True(Host.Logs.Count(l => l == "HitInfo(pos:(1.00, 1.00, 1.00) vel:(2.00, 2.00, 2.00))") > 50);

            // 16 skid chunks parked far below, reused in turn
            GameObject[] chunks = Object.FindObjectsOfType<Rigidbody>().Select(r => r.gameObject).Where(g => g.name == "SkidChunk(Clone)").ToArray();
            // The pool holds 16 skid chunks, all parked at y -9999 or below.
            Assert.Equal(16, chunks.Length);
            Assert.True(chunks.All(c => c.transform.position.y <= -9999));
            // 17 calls over 16 chunks wrap once: the call at x 16 reuses chunks[0], so all 16 sit
            // at y 5 and chunks[0] ends at x 16.
            for (int i = 0; i < 17; i++)
                G.debriManager.createSkidChunk(new Vector3(i, 5, 0), 2, Vector3.up);
            Assert.Equal(16, chunks.Count(c => c.transform.position.y == 5));
            Assert.Equal(16, chunks[0].transform.position.x);
            Assert.InRange(chunks[0].GetComponent<Rigidbody>().mass, 1, 2);

            // deep in the lake: held 3 under its surface (y -2)
            Assert.Single(Lake.lakes);
            Host.ReleaseKey(KeyCode.W);
            Place(car, new Vector3(200, -7, 0));
            Host.RunFrames(2);
            Assert.True(car.isInLake);
            Assert.InRange(car.transform.position.y, -5.01f, -4.8f);
            NoErrors();

            // Back on the splash, the status reads PeerCreated before any connect; after
            // ConnectUsingSettings, four frames reach JoinedLobby.
            LoadSplash();
            Host.RunSeconds(0.5f);
            Assert.Contains("Connecting .\nStatus: PeerCreated", Screen());
            PhotonNetwork.ConnectUsingSettings("22");
            Host.RunFrames(4);
            Assert.Contains("Status: JoinedLobby", Screen());
        }
    }
}
