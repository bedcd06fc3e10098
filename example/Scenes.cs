/*
 * Builds every scene in code and registers one builder per scene name with Host. Each builder
 * creates its root objects inactive through root or canvas, which collect them in the shared roots
 * list. It then fills in components and fields and calls activate, which switches the roots on in
 * list order. Prefabs are built once into static cache fields and reused by later scene loads
 * until they are destroyed. Register has to run before Host loads any scene by name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Zalritor.Example
{
	// The scenes of the build, made in code: the objects the scripts look up, with the fields a scene
	// sets in the inspector. Each scene's roots are built inactive and switched on at the end, so every
	// Awake sees its fields set and the other objects in place, as after a scene load.
	public static class Scenes
	{
		// Game.levelNames of the title ZalritorWars, one builder per name; they follow Garage so that
		// Application.loadedLevel - Game.offsetLevelNum (2) is the map's index.
		public static readonly string[] Maps = { "BioDome", "ComingSoon" };

		/// <summary>
		/// Registration order is Splash, Garage, each entry of Maps in turn, then Profile, which is
		/// the order the Maps comment counts on (BioDome third, at 2).
		/// </summary>
		public static void Register()
		{
			scene("Splash", Splash);
			scene("Garage", Garage);
			foreach (string m in Maps)
			{
				// The copy gives each lambda its own map name.
				string map = m;
				scene(map, () => Map(map));
			}
			scene("Profile", Profile);
		}

		static void scene(string name, Action build)
		{
			// roots is emptied before every build, so objects left from an earlier build are not
			// switched on with the new scene.
			Host.RegisterScene(name, () => { roots.Clear(); build(); });
		}

		// ---------- building blocks

		static readonly List<GameObject> roots = new List<GameObject>();

		/// <summary>
		/// Inactive from creation, so no Awake runs until activate; pos is a world position,
		/// because the object has no parent.
		/// </summary>
		static GameObject root(string name, Vector3 pos = default(Vector3))
		{
			GameObject g = new GameObject(name);
			g.SetActive(false);
			g.transform.position = pos;
			roots.Add(g);
			return g;
		}

		/// <summary>
		/// Loops over a copy and empties roots first, so the list is ready for the next build and a
		/// change to roots during activation cannot break the loop.
		/// </summary>
		static void activate()
		{
			List<GameObject> l = new List<GameObject>(roots);
			roots.Clear();
			foreach (GameObject g in l)
				g.SetActive(true);
		}

		/// <summary>
		/// SetParent with false keeps the local values, so localPos is relative to parent.
		/// </summary>
		static GameObject node(string name, Transform parent, Vector3 localPos = default(Vector3))
		{
			GameObject g = new GameObject(name);
			g.transform.SetParent(parent, false);
			g.transform.localPosition = localPos;
			return g;
		}

		/// <summary>
		/// The RectTransform makes it a UI element. active false hides only this object, and its
		/// children stay hidden with it.
		/// </summary>
		static GameObject ui(string name, Transform parent, bool active = true)
		{
			GameObject g = new GameObject(name, typeof(RectTransform));
			g.transform.SetParent(parent, false);
			if (!active)
				g.SetActive(false);
			return g;
		}

		static Text text(string name, Transform parent, string s = "")
		{
			Text t = ui(name, parent).AddComponent<Text>();
			t.text = s;
			return t;
		}

		/// <summary>
		/// The object's name and its child Text both carry the label.
		/// </summary>
		static Button button(string label, Transform parent, UnityAction onClick = null)
		{
			GameObject g = ui(label, parent);
			Button b = g.AddComponent<Button>();
			text("Text", g.transform, label);
			if (onClick != null)
				b.onClick.AddListener(onClick);
			return b;
		}

		/// <summary>
		/// set runs straight after AddComponent. On an inactive root that is before Awake, so Awake
		/// sees the fields.
		/// </summary>
		static T add<T>(GameObject g, Action<T> set = null) where T : Component
		{
			T c = g.AddComponent<T>();
			if (set != null)
				set(c);
			return c;
		}

		static BoxCollider box(GameObject g, Vector3 size, Vector3 center = default(Vector3), bool trigger = false)
		{
			BoxCollider b = g.AddComponent<BoxCollider>();
			b.size = size;
			b.center = center;
			b.isTrigger = trigger;
			return b;
		}

		/// <summary>
		/// Each call makes its own Material with the given name and colour. It is set as
		/// sharedMaterial, so Unity makes no per-renderer copy.
		/// </summary>
		static MeshRenderer renderer(GameObject g, string material, Color color)
		{
			MeshRenderer r = g.AddComponent<MeshRenderer>();
			r.sharedMaterial = new Material { name = material, color = color };
			return r;
		}

		// A prefab (an asset outside the scene) kept until Host.Reset destroys it.
		static GameObject prefab(ref GameObject cache, string name, Action<GameObject> build, bool rect = false)
		{
			// A destroyed Object converts to false, so a destroyed prefab is built again instead
			// of being returned.
			if (cache)
				return cache;
			cache = Host.CreatePrefab(name);
			// UI prefabs get a RectTransform before build adds their children.
			if (rect)
				cache.AddComponent<RectTransform>();
			build(cache);
			return cache;
		}

		static GameObject emptyPrefab(ref GameObject cache, string name)
		{
			return prefab(ref cache, name, g => { });
		}

		/// <summary>
		/// Names run name0 to name(n-1); Garage asks for maxUpgradeLevelPerStat + 1, one per level
		/// from 0.
		/// </summary>
		static Texture2D[] textures(string name, int n, int w, int h)
		{
			Texture2D[] a = new Texture2D[n];
			for (int i = 0; i < n; i++)
				a[i] = new Texture2D(w, h) { name = name + i };
			return a;
		}

		// The main camera with the two TextMeshes Game.Awake looks up (Game.inform clones them).
		static Camera mainCamera(GameObject g)
		{
			// The MainCamera tag is what Camera.main looks for.
			g.tag = "MainCamera";
			Camera cam = g.AddComponent<Camera>();
			foreach (string n in new[] { "infoTxt", "infoTxtBottom" })
			{
				// infoTxt sits 0.5 above and infoTxtBottom 0.8 below the view centre, both 3 units
				// in front of the camera.
				GameObject t = node(n, g.transform, new Vector3(0, n == "infoTxt" ? 0.5f : -0.8f, 3));
				t.AddComponent<TextMesh>();
				renderer(t, "InfoText", Color.white);
			}
			return cam;
		}

		/// <summary>
		/// Like root, but with a RectTransform and a Canvas and no position.
		/// </summary>
		static GameObject canvas(string name)
		{
			GameObject c = new GameObject(name, typeof(RectTransform));
			c.SetActive(false);
			roots.Add(c);
			c.AddComponent<Canvas>();
			return c;
		}

		// the managers Game.Awake picks up from its own object
		static void managers(GameObject g)
		{
			g.AddComponent<GameManager>();
			g.AddComponent<CarManager>();
			g.AddComponent<BotManager>();
			// The skid chunk pool gets 16 copies of the SkidChunk prefab.
			add<DebriManager>(g, d => { d.skidChunkPrefab = SkidChunkPrefab(); d.totalSkidChunks = 16; });
			g.AddComponent<mgChat>();
			g.AddComponent<GameAudio>();
		}

		/// <summary>
		/// Six colours, given to every MainMenu as _carColorChoices.
		/// </summary>
		static readonly Color[] carColors = { new Color(0.9f, 0.2f, 0.2f), new Color(0.2f, 0.4f, 0.9f), new Color(0.2f, 0.8f, 0.3f), new Color(0.95f, 0.8f, 0.2f), Color.white, Color.black };

		/// <summary>
		/// A new skin on each call, with custom styles bigBucks (size 32) and smallBucks (size 14).
		/// </summary>
		static GUISkin skin()
		{
			return new GUISkin
			{
				name = "ZalritorSkin",
				customStyles = new[] { new GUIStyle { name = "bigBucks", fontSize = 32 }, new GUIStyle { name = "smallBucks", fontSize = 14 } }
			};
		}

		// ---------- prefabs

		static GameObject roomBtnPrefab, leaderRowPrefab, msgBtnPrefab, skidChunkPrefab, nameTextPrefab, flagIconBluePrefab, flagIconRedPrefab;
		static GameObject projectilePrefab, splashPrefab, impactBluePrefab, impactRedPrefab, blastBluePrefab, blastRedPrefab;

		// MainMenu.getRoomBtn fills Text_Room/Text_Players/Text_Map/Text_Mode; Text_Room comes first, so
		// the room's name is the button's label.
		static GameObject RoomButtonPrefab()
		{
			return prefab(ref roomBtnPrefab, "RoomBtn", g =>
			{
				g.AddComponent<Button>();
				foreach (string n in new[] { "Text_Room", "Text_Players", "Text_Map", "Text_Mode" })
					text(n, g.transform);
			}, true);
		}

		// MainMenu.updateLeadersPanel fills one row per leader.
		static GameObject LeaderRowPrefab()
		{
			return prefab(ref leaderRowPrefab, "LeaderRow", g =>
			{
				ui("Image_Flag", g.transform).AddComponent<Image>();
				foreach (string n in new[] { "Text_Rank", "Text_Name", "Text_XP", "Text_Level" })
					text(n, g.transform);
			}, true);
		}

		// SuperChat.getLobbyChat's message row: the button toggles MsgBtn's option and admin panels.
		static GameObject MsgButtonPrefab()
		{
			return prefab(ref msgBtnPrefab, "ChatMsg", g =>
			{
				g.AddComponent<Button>();
				text("Msg", g.transform);
				InputField field = ui("MsgField", g.transform).AddComponent<InputField>();
				GameObject options = ui("Options", g.transform, false);
				GameObject admin = ui("Admin", g.transform, false);
				MsgBtn m = g.AddComponent<MsgBtn>();
				m.inputField = field;
				m.optionsPanel = options;
				m.adminPanel = admin;
				m.blockBtn = button("Block", options.transform);
				m.delBtn = button("Delete", options.transform);
				m.kickBtn = button("Kick", admin.transform);
				m.banBtn = button("Ban", admin.transform);
			}, true);
		}

		/// <summary>
		/// A small physics cube of 0.3 units.
		/// </summary>
		static GameObject SkidChunkPrefab()
		{
			return prefab(ref skidChunkPrefab, "SkidChunk", g =>
			{
				g.AddComponent<Rigidbody>();
				box(g, new Vector3(0.3f, 0.3f, 0.3f));
			});
		}

		static GameObject NameTextPrefab()
		{
			return prefab(ref nameTextPrefab, "NameText", g => g.AddComponent<Text>(), true);
		}

		static GameObject FlagIcon(ref GameObject cache, string name, Color c)
		{
			// Each team has its own cache field, so the blue and red icons are separate prefabs.
			return prefab(ref cache, name, g => g.AddComponent<Image>().color = c, true);
		}

		// The gun's shot: a physics projectile with the team lights and the effects mgProjectile spawns.
		static GameObject ProjectilePrefab()
		{
			return prefab(ref projectilePrefab, "Rocket", g =>
			{
				g.tag = "Bullet";
				// The mass of 40 is given to the Rigidbody before mgProjectile is added.
				g.AddComponent<Rigidbody>().mass = 40;
				g.AddComponent<SphereCollider>().radius = 0.3f;
				GameObject blue = node("blueFX", g.transform);
				blue.AddComponent<Light>().color = Color.blue;
				GameObject red = node("redFX", g.transform);
				red.AddComponent<Light>().color = Color.red;
				add<mgProjectile>(g, p =>
				{
					p.blueFX = blue;
					p.redFX = red;
					// 200 a second: a few units a frame, so it meets a car between frames
					p.speed = 200;
					p.explodeDistThresh = 2;
					p.areaDmgDist = 3;
					p.fx_splash = emptyPrefab(ref splashPrefab, "Splash");
					// Both arrays list blue first, then red.
					p.impactPrefabs = new[] { emptyPrefab(ref impactBluePrefab, "ImpactBlue"), emptyPrefab(ref impactRedPrefab, "ImpactRed") };
					p.damageBlasts = new[] { emptyPrefab(ref blastBluePrefab, "DamageBlastBlue"), emptyPrefab(ref blastRedPrefab, "DamageBlastRed") };
				});
			});
		}

		// ---------- Splash: login, lobby, rooms, leaders, news, chat

		public static void Splash()
		{
			// The camera is the first root, so it is the first object switched on.
			GameObject camObj = root("Main Camera");
			mainCamera(camObj);
			root("CountryDetection").AddComponent<CountryDetection>();

			GameObject c = canvas("Canvas");
			Transform ct = c.transform;
			SplashUI sui = c.AddComponent<SplashUI>();
			GameObject photon = root("Photon");

			// The objects the buttons call, created now; their Awake runs when the scene is switched on.
			GameObject mmcObj = root("MainMenuControler");
			GameObject chatObj = root("SuperChat");
			// Game, phpLogin, MainMenu and the managers all go on the Photon object.
			photon.AddComponent<Game>();
			phpLogin login = photon.AddComponent<phpLogin>();
			MainMenu menu = photon.AddComponent<MainMenu>();
			managers(photon);
			// The controller is created before the buttons, so its methods can be bound as click
			// listeners now and run after activation.
			MainMenuControler mmc = mmcObj.AddComponent<MainMenuControler>();

			GameObject splashPanel = ui("PanelSplash", ct);
			GameObject mainPanel = ui("MainPanel", splashPanel.transform);
			button("Single Player", mainPanel.transform, mmc.startSingleplayerGame);
			button("Online", mainPanel.transform, mmc.startOnlineGame);
			button("Play as Guest", mainPanel.transform, login.playAsGuest);
			// only the main panel shows at first; MainMenuControler.setCPanel switches them
			GameObject mapPanel = ui("MapPanel", splashPanel.transform, false);
			button("Play Map", mapPanel.transform, menu.loadChosenMap);
			mmc.mainPanel = (RectTransform)mainPanel.transform;
			// cPanel starts as the main panel, the one panel built visible.
			mmc.cPanel = mmc.mainPanel;
			mmc.mapPanel = (RectTransform)mapPanel.transform;
			mmc.mapPanelMP = (RectTransform)ui("MapPanelMP", splashPanel.transform, false).transform;
			mmc.msgPanel = (RectTransform)ui("MsgPanel", splashPanel.transform, false).transform;
			mmc.loadingMsgPanel = (RectTransform)ui("LoadingMsgPanel", splashPanel.transform, false).transform;
			mmc.settingsPanel = (RectTransform)ui("SettingsPanel", splashPanel.transform, false).transform;
			mmc.loadPanel = (RectTransform)ui("LoadPanel", splashPanel.transform, false).transform;
			mmc.namePanel = (RectTransform)ui("NamePanel", splashPanel.transform, false).transform;
			mmc.mainMenu = menu;

			GameObject lobby = ui("PanelLobby", ct);
			Transform lt = lobby.transform;
			sui.txtPlayerInfo = text("PlayerInfo", lt);
			GameObject tabs = ui("Tabs", lt);
			foreach (string tab in new[] { "Lobby", "Find", "Leaders", "News", "Garage", "Profile" })
			{
				string name = tab;
				// The copy gives each tab button its own tab name.
				button(name, tabs.transform, () => menu.setTab(name));
			}
			// logout is bound as a static method, with no instance.
			button("Log Out", tabs.transform, phpLogin.logout);
			sui.bBack = button("Back", lt, () => menu.setTab("Lobby"));

			GameObject listing = ui("PanelRoomListing", lt);
			sui.playersRoomsTxt = text("PlayersRooms", listing.transform);
			sui.roomBtnsParentTF = ui("RoomButtons", listing.transform).transform;

			GameObject create = ui("PanelCreateRoom", lt, false);
			// createRoom gets the index into Maps, 0 for BioDome and 1 for ComingSoon.
			for (int i = 0; i < Maps.Length; i++)
			{
				int index = i;
				button("Create " + Maps[i], create.transform, () => menu.createRoom(index));
			}
			// Buttons for levels 5 and 10; -1 is what the "No Max Level" and "No Min Level"
			// buttons pass.
			foreach (int lvl in new[] { 5, 10 })
			{
				int level = lvl;
				button("Max Level " + level, create.transform, () => menu.setRoomMaxLevel(level));
				button("Min Level " + level, create.transform, () => menu.setRoomMinLevel(level));
			}
			button("No Max Level", create.transform, () => menu.setRoomMaxLevel(-1));
			button("No Min Level", create.transform, () => menu.setRoomMinLevel(-1));

			GameObject leaders = ui("PanelLeaders", lt, false);
			sui.leaderBtnsParentTF = ui("LeaderRows", leaders.transform).transform;
			GameObject news = ui("PanelNews", lt, false);
			sui.newsText = text("NewsText", news.transform);
			sui.tLobbyNicknames = text("LobbyNicknames", lt);

			sui.panel_splash = splashPanel;
			sui.panel_lobby = lobby;
			sui.panel_RoomListing = listing;
			sui.panel_createRoom = create;
			sui.panel_leaders = leaders;
			sui.panel_news = news;
			// The Loading text's object is visible from the start.
			sui.loadingObj = text("Loading", ct, "Loading...").gameObject;
			sui.roomBtnPrefab = RoomButtonPrefab();
			sui.leaderBtnPrefab = LeaderRowPrefab();

			GameObject chatPanel = ui("ChatPanel", ct);
			GameObject scroll = ui("ChatScroll", chatPanel.transform);
			SuperChat chat = chatObj.AddComponent<SuperChat>();
			chat.chatPanel = chatPanel;
			chat.scrollRect = scroll.AddComponent<ScrollRect>();
			chat.msgBtnContainer = ui("ChatContent", scroll.transform);
			chat.inputField = ui("ChatInput", chatPanel.transform).AddComponent<InputField>();
			chat.msgBtnPrefab = MsgButtonPrefab();

			GUISkin lobbySkin = skin();
			// A separate skin holding only the "connecting" style.
			GUISkin statusSkin = new GUISkin { name = "StatusSkin", customStyles = new[] { new GUIStyle { name = "connecting" } } };
			root("ConnectingStatus").AddComponent<ShowStatusWhenConnecting>().Skin = statusSkin;

			login.mainRef = mmc;
			login.customSkin = lobbySkin;
			menu.customSkin = lobbySkin;
			menu._carColorChoices = carColors;

			// Switch on in this order: the camera, the UI and chat, then the Photon object (Game first).
			roots.Remove(photon);
			// Moving Photon to the end gives the order Main Camera, CountryDetection, Canvas,
			// MainMenuControler, SuperChat, ConnectingStatus, Photon.
			roots.Add(photon);
			activate();
		}

		// ---------- Garage: upgrades (IMGUI) and the car's name

		public static void Garage()
		{
			// The camera sits 2 up and 8 back from the origin, where GarageCar stands.
			mainCamera(root("Main Camera", new Vector3(0, 2, -8)));
			GameObject g = root("Game");
			g.AddComponent<Game>();
			MainMenu menu = add<MainMenu>(g, m =>
			{
				m.customSkin = skin();
				m._carColorChoices = carColors;
				m.statsBG = new Texture2D(1060, 600) { name = "statsBG" };
				// One dot texture per upgrade level, each 200 by 30.
				m.statsDots = textures("statsDots", Game.maxUpgradeLevelPerStat + 1, 200, 30);
				m.statsBtnMinusNorm = new Texture2D(30, 30) { name = "minus" };
				m.statsBtnMinusOV = new Texture2D(30, 30) { name = "minusOver" };
				m.statsBtnPlusNorm = new Texture2D(30, 30) { name = "plus" };
				m.statsBtnPlusOV = new Texture2D(30, 30) { name = "plusOver" };
				m.motorBucksLabelPos = new Vector2(700, 120);
				m.statsDotsPosStart = new Vector2(100, 150);
				m.statsDotsDim = new Vector2(200, 30);
				m.statsDotsYspace = 40;
				m.minusBtnPos = new Vector2(60, 0);
			});
			GameObject car = root("GarageCar");
			car.AddComponent<Cosmetic>().typeName = "Zalritor Rover";
			// The body uses the "ColorMe" material name, as on the player car's body.
			renderer(node("Body", car.transform), "ColorMe", Color.white);

			Transform ct = canvas("Canvas").transform;
			button("Play Map", ct, menu.loadChosenMap);
			// Back reloads Splash through MainMenu.loadLevel.
			button("Back", ct, () => menu.loadLevel("Splash"));
			activate();
		}

		// ---------- Profile: a plain scene

		public static void Profile()
		{
			mainCamera(root("Main Camera"));
			GameObject g = root("Game");
			g.AddComponent<Game>();
			// hideGUI is set before Awake; the scene shows only its title and Back.
			MainMenu menu = add<MainMenu>(g, m => { m.hideGUI = true; m._carColorChoices = carColors; });
			Transform ct = canvas("Canvas").transform;
			text("Title", ct, "Profile");
			button("Back", ct, () => menu.loadLevel("Splash"));
			activate();
		}

		// ---------- a map: capture the flag between two bases, the client's car, a lake

		public static void Map(string mapName)
		{
			// camera rig with the HUD bits CarCam and Game switch
			GameObject camObj = root("CarCam", new Vector3(0, 6, -340));
			// The camera starts 6 up at z -340, 20 behind the player car at z -320.
			Camera cam = mainCamera(camObj);
			GameObject healthBarHUD = node("HealthBarHUD", camObj.transform);
			GameObject arrow = node("ArrowPointer", camObj.transform, new Vector3(0, 1.2f, 4));
			// The arrow starts hidden.
			arrow.SetActive(false);
			// looking a little above the car, so the screen centre (the gun's aim) is just below the horizon
			CarCam carCam = add<CarCam>(camObj, cc => { cc.cam = cam; cc.healthBar = healthBarHUD; cc.arrowPointer = arrow; cc.lookHeight = cc.height - 0.5f; });

			// ground: y = 0 within walls at x, z = +-500, but a basin (floor -8) for the lake at x 150..250, z -50..50
			GameObject world = root("World");
			// With top 0 each box is 10 thick; Ground spans x -500..150 and z -500..500, so it is
			// centred at (-175, -5, 0) with size 650 by 10 by 1000.
			groundBox(world, "Ground", -500, 150, -500, 500, 0);
			groundBox(world, "GroundEast", 250, 500, -500, 500, 0);
			groundBox(world, "GroundNorth", 150, 250, 50, 500, 0);
			groundBox(world, "GroundSouth", 150, 250, -500, -50, 0);
			// The lake bed lies at y -18..-8, inside the gap the four ground boxes leave at x
			// 150..250 and z -50..50.
			groundBox(world, "LakeBed", 150, 250, -50, 50, -8);
			// A wall with top 20 is 30 thick and spans y -10..20.
			groundBox(world, "WallWest", -510, -500, -510, 510, 20);
			groundBox(world, "WallEast", 500, 510, -510, 510, 20);
			groundBox(world, "WallSouth", -500, 500, -510, -500, 20);
			groundBox(world, "WallNorth", -500, 500, 500, 510, 20);

			// The lake centre is at (200, -5, 0), above the middle of the basin.
			GameObject lake = root("Lake", new Vector3(200, -5, 0));
			lake.tag = "Water";
			// the deep water, 2 below the surface: a car is under the surface (and splashes) before its net sphere is in the lake
			box(lake, new Vector3(100, 4, 100), new Vector3(0, -1, 0), true);
			// In world space the water trigger spans y -8..-4 over the whole basin, and
			// WaterSurface sits at y -2.
			Transform surface = node("WaterSurface", lake.transform, new Vector3(0, 3, 0)).transform;
			add<Lake>(lake, l => { l.waterSurfaceTF = surface; l.underwaterFogColor = new Color(0.1f, 0.3f, 0.4f); });

			Texture2D flagIcon = new Texture2D(22, 22) { name = "flagIcon" };
			foreach (string team in new[] { "blue", "red" })
			{
				// Blue's base is at z -350 facing +z, and red's is at z +350 turned 180 degrees,
				// so both face the centre.
				float z = team == "blue" ? -350 : 350;
				Quaternion facing = Quaternion.Euler(0, team == "blue" ? 0 : 180, 0);
				GameObject b = root("BaseTeam-" + team, new Vector3(0, 0, z));
				// Its trigger covers 20 by 20 and y 0..6 around the base.
				box(node("baseTrig-" + team, b.transform), new Vector3(20, 6, 20), new Vector3(0, 3, 0), true);
				GameObject fw = node("Fireworks", b.transform, new Vector3(0, 10, 0));
				node("Sparks", fw.transform);
				fw.AddComponent<FinishBox>();

				GameObject ff = root("ForceField-" + team, new Vector3(0, 0, z));
				ff.tag = "ForceField-" + team;
				// The force field is a 60 by 60 trigger, 20 high, with a translucent team colour.
				box(ff, new Vector3(60, 20, 60), new Vector3(0, 10, 0), true);
				renderer(ff, "ForceField", new Color(team == "blue" ? 0.3f : 1, 0.3f, team == "blue" ? 1 : 0.3f, 0.2f));
				ff.AddComponent<FadeShader>();

				// Each flag stands 10 units behind its base, away from the centre: z -360 for blue
				// and z 360 for red.
				GameObject flag = root("flag-" + team, new Vector3(0, 1, z + (team == "blue" ? -10 : 10)));
				flag.AddComponent<SphereCollider>().isTrigger = true;
				flag.GetComponent<SphereCollider>().radius = 2.5f;
				flag.AddComponent<Flag>().teamNameTxt = team;
				// Flagtag is internal to the game's assembly: added by type name, as the scene file does
				Component tag = flag.AddComponent(typeof(Game).Assembly.GetType("Zalritor.Flagtag"));
				// The icon field is set through reflection, because the type is only known at run
				// time.
				tag.GetType().GetField("icon").SetValue(tag, flagIcon);
			}

			GameObject spawns = root("spawns");
			// Two spawn points per side, 30 either side of the centre line and 300 from the
			// middle.
			Vector3[] spawnPos = { new Vector3(-30, 1, -300), new Vector3(30, 1, -300), new Vector3(-30, 1, 300), new Vector3(30, 1, 300) };
			for (int i = 0; i < spawnPos.Length; i++)
			{
				Transform s = node("spawnPos_" + (i + 1), spawns.transform, spawnPos[i]).transform;
				// Spawns with z below 0 face +z and the others face -z, so every car starts facing
				// the field.
				s.rotation = Quaternion.Euler(0, spawnPos[i].z < 0 ? 0 : 180, 0);
			}

			// HUD canvas
			GameObject c = canvas("CanvasGame");
			Transform ct = c.transform;
			GameObject teamInfo = ui("PanelTeamInfo", ct);
			GameObject moreGames = ui("PanelMoreGames", ct, false);
			text("MoreGamesTxt", moreGames.transform, "Round Over - more games at " + Game.sponsor);
			// single player waits in Results for the player to continue
			button("Continue", moreGames.transform, () => Game.s.beginNextRound());
			GameObject tags = ui("Infotags", ct);
			Infotags infotags = add<Infotags>(tags, it =>
			{
				it.panelBlueTeam = ui("PanelBlueTeam", tags.transform).transform;
				it.panelRedTeam = ui("PanelRedTeam", tags.transform).transform;
				// Four text slots per team, Blue1..Blue4 and Red1..Red4.
				for (int i = 1; i <= 4; i++)
				{
					text("Blue" + i, it.panelBlueTeam);
					text("Red" + i, it.panelRedTeam);
				}
			});
			add<CanvasGame>(c, cg =>
			{
				cg.infotags = infotags;
				cg.txtClock = text("txtClock", ct);
				cg.panelTeamInfo = teamInfo;
				// The kill and flag counters start at "0".
				cg.txtBlueKills = text("BlueKills", teamInfo.transform, "0");
				cg.txtRedKills = text("RedKills", teamInfo.transform, "0");
				cg.txtBlueFlags = text("BlueFlags", teamInfo.transform, "0");
				cg.txtRedFlags = text("RedFlags", teamInfo.transform, "0");
				cg.panelMoreGames = moreGames;
				cg.flagIconBluePrefab = FlagIcon(ref flagIconBluePrefab, "FlagIconBlue", Color.blue);
				cg.flagIconRedPrefab = FlagIcon(ref flagIconRedPrefab, "FlagIconRed", Color.red);
			});

			// Game is created after the HUD canvas and CarCam, so its fields can point at them.
			GameObject g = root("Game");
			add<Game>(g, gm =>
			{
				gm.isPlayLevel = true;
				gm.assignPlayMode = PlayMode.Arena;
				gm.assignArenaMode = ArenaMode.CaptureTheFlag;
				gm.canvasUI = c;
				// The surface transform, not a number, is what Game takes as the water height.
				gm.assignWaterY = surface;
				gm.nameTextPrefab = NameTextPrefab();
				gm.cam = carCam;
			});
			managers(g);

			// The car starts on the blue side, 30 in front of the blue base.
			PlayerCar(new Vector3(0, 1.2f, -320));
			activate();
		}

		static void groundBox(GameObject world, string name, float x0, float x1, float z0, float z1, float top)
		{
			// Boxes above ground reach 10 below y 0, and boxes with top 0 or lower are 10 thick;
			// e.g. top 20 gives h 30 and a centre at y 5.
			float h = top > 0 ? top + 10 : 10;
			GameObject g = node(name, world.transform, new Vector3((x0 + x1) / 2, top - h / 2, (z0 + z1) / 2));
			box(g, new Vector3(x1 - x0, h, z1 - z0));
			renderer(g, "Mud", new Color(0.4f, 0.3f, 0.2f));
			// the layer walkers (Victim) stand on
			g.layer = LayerMask.NameToLayer("Ground");
		}

		// The client's car, tagged "Player" (Game.Start adds its Player): body, four wheels, a gun.
		public static GameObject PlayerCar(Vector3 pos)
		{
			GameObject car = root("PlayerCar", pos);
			car.tag = "Player";
			// The body box is 2 by 0.8 by 4 units, centred 0.6 up, so it spans y 0.2..1.0 above
			// the car's origin.
			car.AddComponent<Rigidbody>().mass = 1000;
			box(car, new Vector3(2, 0.8f, 4), new Vector3(0, 0.6f, 0));
			GameObject body = node("Body", car.transform, new Vector3(0, 0.6f, 0));
			renderer(body, "ColorMe", Color.white);
			node("TurboFX", body.transform, new Vector3(0, 0, -2.2f)).SetActive(false);
			node("CockpitCamPos", node("Cockpit", body.transform, new Vector3(0, 0.5f, 0.3f)).transform);
			foreach (string w in new[] { "WheelFL", "WheelFR", "WheelBL", "WheelBR" })
			{
				// w[5] is the letter after "Wheel". WheelBR therefore sits at (1, 0, -1.5) and
				// WheelFL at (-1, 0, 1.5).
				GameObject wheel = node(w, car.transform, new Vector3(w.EndsWith("L") ? -1 : 1, 0, w[5] == 'F' ? 1.5f : -1.5f));
				WheelCollider wc = wheel.AddComponent<WheelCollider>();
				wheel.AddComponent<SuperWheel>().wheelCol = wc;
			}
			// The net sphere is a trigger of radius 1 at the body centre, which mgCar gets as
			// netSphereCol.
			GameObject net = node("NetSphere", car.transform, new Vector3(0, 0.6f, 0));
			SphereCollider netCol = net.AddComponent<SphereCollider>();
			netCol.isTrigger = true;
			netCol.radius = 1;

			GameObject gun = node("Gun", car.transform, new Vector3(0, 1.4f, 0.5f));
			// FirePoint lies 1.5 in front of the gun, so it is at (0, 1.4, 2) from the car's
			// origin.
			Transform firePoint = node("FirePoint", gun.transform, new Vector3(0, 0, 1.5f)).transform;
			WeaponLauncher launcher = add<WeaponLauncher>(gun, wl =>
			{
				wl.projectileObj = ProjectilePrefab();
				// Empty arrays rather than null for the muzzle effects and the sounds.
				wl.MuzzleColors = new GameObject[0];
				wl.gunSounds = new AudioClip[0];
			});
			// on the car's root, which mgCar sends resetGun and addMyHonorPoints to
			add<mgGun>(car, mg => { mg.firePoint = firePoint; mg.weapons = new[] { launcher }; });

			node("Healthbar", car.transform, new Vector3(0, 3, 0)).AddComponent<Healthbar>();
			car.AddComponent<CarSound>();
			car.AddComponent<NetCar>();
			add<mgCar>(car, m =>
			{
				m.carType = CarType.Car;
				m.jumpForce = 0.12f;
				m.netSphereCol = netCol;
				// A straight curve from (0, 0) to (1, 1): the output equals the input.
				m.wheelSlipCurve = AnimationCurve.Linear(0, 0, 1, 1);
				m.passengers = new List<Player>();
			});
			return car;
		}
	}
}
