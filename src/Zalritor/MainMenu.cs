/*
 * Runs the splash-scene lobby and the garage upgrade screen. A one-second repeating updateGUI
 * shows or hides the room listing, leaders and news panels according to menuMode, and refreshes
 * the player and room totals. updateRoomListing turns Photon's room list into buttons: it reuses
 * existing buttons through getRoomBtn, then destroys the ones it did not touch in cleanRoomBtns.
 * Clicking a room or the create button leads to joinRoom or createRoom, which fill the static
 * chosen-room fields before loadLevel switches scenes. OnGUI draws the upgrade screen, keeping
 * per-stat levels in PlayerPrefs and moving phpLogin.curMotorBucks. Coroutines fetch the
 * leaderboard and news from web endpoints.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Zalritor
{
	public class MainMenu : MonoBehaviour
	{
		/// <summary>
		/// Assigned in Awake, so it refers to the most recently awakened instance.
		/// </summary>
		public static MainMenu s;

		private Game g;
		private SplashUI splashUI;
		public Text[] roomTxts;
		public Color[] _carColorChoices;
		/// <summary>
		/// Static copy of the inspector array _carColorChoices, assigned in Awake.
		/// </summary>
		public static Color[] carColorChoices;
		public static Color carColorChoice;
		public float lobbyWidth = 800f;
		public float lobbyHeight = 380f;
		public float scrollPosWidth = 528f;
		public int leftColWidth = 110;
		public GameObject newRoomBtn;
		public GameObject loadingCanvas;
		public float lobbyX;
		/// <summary>
		/// These statics outlive the scene change made by loadLevel, so the next scene can read the
		/// chosen room, map, privacy and host role.
		/// </summary>
		public static string chosenRoomName;
		public static string chosenMapName;
		public static bool chosenRoomIsPrivate;
		public static bool pIsHost;
		public static bool pIsAdmin;
		private bool attemptingToConnect;
		private bool loadingLevel;
		private bool mapLockEnabled;
		public GUISkin customSkin;
		public GUISkin customSkin_Locked;
		public GUIStyle activeStyle;
		public GUIStyle scrollViewStyle;
		public Texture2D btnActiveTex;
		public Texture2D btnActiveHoverTex;
		public Texture2D curStatsBG;
		public Rect curStatsBGRect;
		private Vector2 scrollPos = Vector2.zero;
		/// <summary>
		/// A value of -1 means no limit; updateRoomListing and joinRoom use the same convention.
		/// </summary>
		private static int _chosenRoomMaxLevel = -1;
		private static int _chosenRoomMinLevel = -1;
		public static int chosenRoomMaxLevel
		{
			get
			{
				return _chosenRoomMaxLevel;
			}
			set
			{
				_chosenRoomMaxLevel = value;
			}
		}
		public static int chosenRoomMinLevel
		{
			get
			{
				return _chosenRoomMinLevel;
			}
			set
			{
				_chosenRoomMinLevel = value;
			}
		}
		/// <summary>
		/// Set by setTab. updateGUI uses it to pick the visible panel, and updateRoomListing uses
		/// it to choose between the per-room ("Lobby") and per-player ("Find") listing.
		/// </summary>
		private string menuMode = "Lobby";
		private string curTab = "Lobby";
		private string findName = string.Empty;
		private int prevRoomCount = 999;
		private int prevAvailableRoomCount = 999;
		private string[] leaders;
		public Texture garageComingSoonImg;
		public Texture statsBG;
		public Texture2D statsBtnPlusOV;
		public Texture2D statsBtnMinusOV;
		public Texture2D statsBtnPlusNorm;
		public Texture2D statsBtnMinusNorm;
		public Texture[] statsDots;
		public Vector2 offsetAll;
		public Vector2 statsDotsPosStart;
		public Vector2 motorBucksLabelPos;
		public Vector2 statsDotsDim;
		public float statsDotsYspace;
		public Vector2 minusBtnPos;
		public string carName = string.Empty;
		private string newRoomName = string.Empty;
		private CountryDetection countryDetection;
		private phpLogin _phpLogin;
		private bool playerHasUpgradedBefore;
		private bool holdingShiftDown;
		/// <summary>
		/// Counts only the updateGUI calls that get past its early return. The create button
		/// appears once this exceeds 3.
		/// </summary>
		private int cGUIupdate;
		/// <summary>
		/// Filled with every listing child at the start of updateRoomListing. accountRoomBtn
		/// removes each button that is reused or created, and cleanRoomBtns destroys whatever is
		/// left.
		/// </summary>
		private List<GameObject> roomBtnsNotAccountedFor;
		private int showTotalRooms;
		private int showTotalPlayers;
		private bool guiInited;
		private GUIStyle style_bigBucks;
		private GUIStyle style_smallBucks;
		public bool hideGUI;
		/// <summary>
		/// Keeps a second leaderboard fetch from starting while one is still running.
		/// </summary>
		private bool wwwBusy_ShowLeaders;
		private GUIStyle style_minus = new GUIStyle();
		private GUIStyle style_plus = new GUIStyle();
		private void Awake()
		{
			s = this;
			g = Game.s;
			menuMode = "Lobby";
			_phpLogin = GetComponent<phpLogin>();
			carColorChoices = _carColorChoices;
			Cursor.lockState = CursorLockMode.None;
			Game.setCursor(true);
			// At exactly 800 pixels wide the lobby area shrinks to 714 by 355.
			if (Screen.width == 800)
			{
				lobbyWidth = 714f;
				lobbyHeight = 355f;
			}
			countryDetection = FindObjectOfType(typeof(CountryDetection)) as CountryDetection;
			// The room choices below are reset only when the menu wakes in the Splash scene.
			if (SceneManager.GetActiveScene().name != "Splash")
			{
				return;
			}
			pIsHost = false;
			// Random.Range with ints excludes the maximum, so names run from "Room 1000" to "Room
			// 9998".
			chosenRoomName = "Room " + UnityEngine.Random.Range(1000, 9999);
			chosenRoomMaxLevel = -1;
			chosenRoomMinLevel = -1;
			if (newRoomBtn != null)
			{
				newRoomBtn.SetActive(false);
			}
		}
		private void Start()
		{
			if (SceneManager.GetActiveScene().name != "Splash")
			{
				return;
			}
			splashUI = SplashUI.s;
			Game.chosenMapName = Game.levelNames[0];
			// The first updateGUI call runs at once, then one runs every second for as long as
			// this component lives.
			InvokeRepeating("updateGUI", 0f, 1f);
		}
		private void Update()
		{
			if (!g.isInLobby)
			{
				return;
			}
			// Refreshes the listing on each change of Shift state, so the editor-only private
			// create button switches without waiting for the next one-second tick.
			bool shiftHeld = Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift);
			if (!holdingShiftDown && shiftHeld)
			{
				holdingShiftDown = true;
				updateRoomListing();
			}
			else if (!shiftHeld && holdingShiftDown)
			{
				holdingShiftDown = false;
				updateRoomListing();
			}
		}
		public void updateGUI()
		{
			// Single-player sessions and logged-out players get no lobby panels. This return also
			// keeps cGUIupdate from counting.
			if (Game.isSinglePlayer || !phpLogin.logged)
			{
				return;
			}
			cGUIupdate++;
			if (g.isInLobby)
			{
				// The back button is visible only while Photon is connected.
				splashUI.bBack.gameObject.SetActive(PhotonNetwork.connected);
			}
			if (g.isInLobby && (menuMode == "Lobby" || menuMode == "Find"))
			{
				if (!splashUI.panel_RoomListing.activeInHierarchy)
				{
					splashUI.panel_RoomListing.SetActive(true);
				}
				updateRoomListing();
			}
			else if (splashUI.panel_RoomListing.activeInHierarchy)
			{
				splashUI.panel_RoomListing.SetActive(false);
			}
			if (g.isInLobby && menuMode == "Leaders")
			{
				if (!splashUI.panel_leaders.activeInHierarchy)
				{
					splashUI.panel_leaders.SetActive(true);
				}
			}
			else if (splashUI.panel_leaders.activeInHierarchy)
			{
				splashUI.panel_leaders.SetActive(false);
			}
			if (g.isInLobby && menuMode == "News")
			{
				if (!splashUI.panel_news.activeInHierarchy)
				{
					splashUI.panel_news.SetActive(true);
				}
			}
			else if (splashUI.panel_news.activeInHierarchy)
			{
				splashUI.panel_news.SetActive(false);
			}
			if (!g.isInLobby)
			{
				return;
			}
			// Uses singular words for a count of one. For example, 1 player in 3 rooms shows "1
			// Player" and "3 Rooms" on two lines.
			if (showTotalPlayers > 0)
			{
				string playersWord = "Players";
				if (showTotalPlayers == 1)
				{
					playersWord = "Player";
				}
				string roomsWord = "Rooms";
				if (showTotalRooms == 1)
				{
					roomsWord = "Room";
				}
				splashUI.playersRoomsTxt.text = showTotalPlayers + " " + playersWord + "\n" + showTotalRooms + " " + roomsWord;
			}
			else
			{
				splashUI.playersRoomsTxt.text = string.Empty;
			}
		}
		private void updateLeadersPanel()
		{
			// Rebuilds the leaderboard from scratch on each call, with one row per leaders entry.
			mgExtensions.DestroyChildren(splashUI.leaderBtnsParentTF);
			if (leaders == null || leaders.Length <= 0)
			{
				return;
			}
			int rank = 0;
			foreach (string entry in leaders)
			{
				// rank goes up before the comma check, so a skipped entry still uses up a rank
				// number. At most 199 entries are looked at.
				if (++rank > 199)
				{
					break;
				}
				// Each entry reads name,xp,country; an entry without a comma is skipped, and one
				// with exactly two fields has no country, so it gets the "XX" flag below.
				if (entry.Split(',').Length > 1)
				{
					string countryCode = (entry.Split(',').Length > 2) ? entry.Split(',')[2] : string.Empty;
					string leaderName = entry.Split(',')[0];
					Sprite sprite = null;
					// Uses the "XX" flag when the country code has no sprite. Rows get no flag at
					// all when there is no CountryDetection in the scene.
					if (countryDetection != null)
					{
						sprite = countryDetection.LoadFlagSprite(countryCode);
						if (sprite == null)
						{
							sprite = countryDetection.LoadFlagSprite("XX");
						}
					}
					GameObject row = Instantiate(splashUI.leaderBtnPrefab);
					if (sprite != null)
					{
						row.transform.Find("Image_Flag").GetComponent<Image>().sprite = sprite;
					}
					row.transform.Find("Text_Rank").GetComponent<Text>().text = string.Empty + rank;
					row.transform.Find("Text_Name").GetComponent<Text>().text = leaderName;
					// The shown XP is the raw value times Game.xpCoef, rounded down, while the
					// level comes from the raw value. int.Parse throws if the field is not
					// numeric, which stops the rebuild partway.
					int scaledXP = Mathf.FloorToInt(Game.xpCoef * int.Parse(entry.Split(',')[1]));
					row.transform.Find("Text_XP").GetComponent<Text>().text = mgExtensions.commas(scaledXP);
					row.transform.Find("Text_Level").GetComponent<Text>().text = string.Empty + Game.calcLevel(int.Parse(entry.Split(',')[1]));
					row.transform.SetParent(splashUI.leaderBtnsParentTF, false);
				}
			}
		}
		public void setRoomMaxLevel(int req)
		{
			chosenRoomMaxLevel = req;
			print("chosenRoomMaxLevel: " + chosenRoomMaxLevel);
		}
		public void setRoomMinLevel(int req)
		{
			chosenRoomMinLevel = req;
			print("chosenRoomMinLevel: " + chosenRoomMinLevel);
		}
		private void updateRoomListing()
		{
			int roomCount = 0;
			int availableRoomCount = 0;
			// The player total adds up every listed room, including rooms filtered out below, but
			// showTotalRooms counts only rooms that pass the filters.
			showTotalPlayers = 0;
			roomBtnsNotAccountedFor = mgExtensions.GetAllChildren(splashUI.roomBtnsParentTF.gameObject);
			RoomInfo[] roomList = PhotonNetwork.GetRoomList();
			foreach (RoomInfo roomInfo in roomList)
			{
				showTotalPlayers += roomInfo.PlayerCount;
				string roomName = roomInfo.Name;
				if (roomInfo.CustomProperties["countdownToRace"] != null)
				{
					// The property is unboxed as a double before it becomes an int. Rooms whose
					// countdown is below 11 are left out of the listing.
					int countdownToRace = (int)(double)roomInfo.CustomProperties["countdownToRace"];
					if (countdownToRace < 11)
					{
						continue;
					}
				}
				// A room with no netVersion is treated as matching. Rooms on a higher netVersion
				// than this client are hidden, and rooms on a lower one are still shown.
				int roomNetVersion = 0;
				if (roomInfo.CustomProperties["netVersion"] != null)
				{
					roomNetVersion = (int)roomInfo.CustomProperties["netVersion"];
				}
				else
				{
					roomNetVersion = Game.netVersion;
				}
				if (roomNetVersion > Game.netVersion)
				{
					continue;
				}
				GameState gameState = (GameState)roomInfo.CustomProperties["curGameState"];
				if (gameState == GameState.Idle)
				{
					continue;
				}
				int thisRoomMaxLevel = -1;
				if (roomInfo.CustomProperties["maxLevel"] != null)
				{
					thisRoomMaxLevel = (int)roomInfo.CustomProperties["maxLevel"];
				}
				int thisRoomMinLevel = -1;
				if (roomInfo.CustomProperties["minLevel"] != null)
				{
					thisRoomMinLevel = (int)roomInfo.CustomProperties["minLevel"];
				}
				roomCount++;
				availableRoomCount++;
				string roomMapName = (string)roomInfo.CustomProperties["levelName"];
				if (menuMode == "Find")
				{
					string roomNicknames = roomInfo.CustomProperties["roomNicknames"] as string;
					if (roomNicknames != null)
					{
						foreach (string playerName in roomNicknames.Split(",".ToCharArray()))
						{
							if (playerName != string.Empty)
							{
								string minLevelTxt = (thisRoomMinLevel == -1) ? string.Empty : (" Min:" + thisRoomMinLevel);
								string maxLevelTxt = (thisRoomMaxLevel == -1) ? string.Empty : (" Max:" + thisRoomMaxLevel);
								Button roomBtn = getRoomBtn(roomInfo.Name, roomMapName, minLevelTxt + maxLevelTxt, playerName).GetComponent<Button>();
								// Buttons are reused across refreshes, so old listeners are
								// removed first; otherwise each refresh would add another join
								// handler.
								roomBtn.onClick.RemoveAllListeners();
								Text modeTxt = roomBtn.transform.Find("Text_Mode").GetComponent<Text>();
								// Only the minimum level is checked against phpLogin.curLevel. The
								// maximum is only displayed and passed on to joinRoom.
								if (phpLogin.curLevel < thisRoomMinLevel)
								{
									roomBtn.interactable = false;
									continue;
								}
								// A room counts as full at MaxPlayers - 2, as in the lobby list
								// below.
								if (roomInfo.PlayerCount >= roomInfo.MaxPlayers - 2)
								{
									modeTxt.text = "[FULL]";
									roomBtn.interactable = false;
									continue;
								}
								roomBtn.interactable = true;
								// The delegate captures this iteration's locals, so each button
								// joins its own room.
								roomBtn.onClick.AddListener(delegate
								{
									joinRoom(roomName, roomMapName, thisRoomMinLevel, thisRoomMaxLevel);
								});
							}
						}
					}
				}
				else
				{
					string minLevelTxt = (thisRoomMinLevel == -1) ? string.Empty : (" Min:" + thisRoomMinLevel);
					string maxLevelTxt = (thisRoomMaxLevel == -1) ? string.Empty : (" Max:" + thisRoomMaxLevel);
					Button roomBtn = getRoomBtn(roomInfo.Name, roomMapName, minLevelTxt + maxLevelTxt).GetComponent<Button>();
					roomBtn.onClick.RemoveAllListeners();
					Text playersTxt = roomBtn.transform.Find("Text_Players").GetComponent<Text>();
					if (phpLogin.curLevel < thisRoomMinLevel)
					{
						// Capacity shown is MaxPlayers - 2. For example, MaxPlayers 10 with 3
						// players shows "3 / 8", and the room counts as full at 8.
						playersTxt.text = roomInfo.PlayerCount + " / " + (roomInfo.MaxPlayers - 2);
						roomBtn.interactable = false;
					}
					else if (roomInfo.PlayerCount >= roomInfo.MaxPlayers - 2)
					{
						playersTxt.text = "[FULL]";
						roomBtn.interactable = false;
					}
					else
					{
						playersTxt.text = roomInfo.PlayerCount + " / " + (roomInfo.MaxPlayers - 2);
						roomBtn.interactable = true;
						roomBtn.onClick.AddListener(delegate
						{
							joinRoom(roomName, roomMapName, thisRoomMinLevel, thisRoomMaxLevel);
						});
					}
				}
			}
			prevRoomCount = roomCount;
			prevAvailableRoomCount = availableRoomCount;
			showTotalRooms = roomCount;
			// The create button is itself a listing button that getRoomBtn finds by its Text_Room
			// label. SetAsLastSibling keeps it at the bottom.
			if (menuMode == "Lobby" && cGUIupdate > 3)
			{
				GameObject createBtn;
				if (Application.isEditor && holdingShiftDown)
				{
					// Each refresh rewrites chosenRoomIsPrivate: it is true only in the editor
					// while Shift is held.
					chosenRoomIsPrivate = true;
					createBtn = getRoomBtn("[ CREATE PRIVATE ]", string.Empty, string.Empty);
				}
				else
				{
					chosenRoomIsPrivate = false;
					createBtn = getRoomBtn("[ CREATE NEW ]", string.Empty, string.Empty);
				}
				createBtn.transform.SetAsLastSibling();
				createBtn.transform.Find("Text_Players").GetComponent<Text>().text = string.Empty;
				createBtn.GetComponent<Button>().onClick.RemoveAllListeners();
				createBtn.GetComponent<Button>().onClick.AddListener(delegate
				{
					setTab("CreateRoom");
				});
			}
			// Removes buttons for rooms that disappeared or were filtered out during this pass.
			cleanRoomBtns();
		}
		public void createRoom(int mapIndex)
		{
			// mapIndex must be a valid index into Game.levelNames.
			string mapName = Game.levelNames[mapIndex];
			// Once a name is generated, newRoomName keeps it, so later calls reuse the same room
			// name.
			if (newRoomName.Length == 0)
			{
				newRoomName = "Room " + UnityEngine.Random.Range(1000, 9999);
			}
			chosenRoomName = newRoomName;
			Game.chosenMapName = mapName;
			chosenMapName = mapName;
			pIsHost = true;
			// When garages are enabled, the player goes to the Garage scene first instead of the
			// map.
			if (g.hasGarage)
			{
				loadLevel("Garage");
			}
			else
			{
				loadLevel(chosenMapName);
			}
		}
		private void cleanRoomBtns()
		{
			foreach (GameObject roomBtn in roomBtnsNotAccountedFor)
			{
				Destroy(roomBtn);
			}
		}
		private GameObject accountRoomBtn(GameObject roomChild)
		{
			// Taking the button off the leftover list keeps cleanRoomBtns from destroying it.
			if (roomBtnsNotAccountedFor.Contains(roomChild))
			{
				roomBtnsNotAccountedFor.Remove(roomChild);
			}
			return roomChild;
		}
		/// <summary>
		/// Returns the first child whose Text_Room equals roomName, also requiring Text_Players to
		/// equal playerName when one is given. Otherwise it creates, labels and parents a new
		/// button. Every returned button is marked as accounted for.
		/// </summary>
		private GameObject getRoomBtn(string roomName, string levelName, string levelTxt, string playerName = "")
		{
			foreach (Transform roomBtn in splashUI.roomBtnsParentTF)
			{
				if (roomBtn.Find("Text_Room").GetComponent<Text>().text != roomName)
				{
					continue;
				}
				if (playerName.Length == 0)
				{
					return accountRoomBtn(roomBtn.gameObject);
				}
				if (roomBtn.Find("Text_Players").GetComponent<Text>().text == playerName)
				{
					return accountRoomBtn(roomBtn.gameObject);
				}
			}
			GameObject newBtn = Instantiate(splashUI.roomBtnPrefab);
			newBtn.transform.Find("Text_Room").GetComponent<Text>().text = roomName;
			if (playerName.Length > 0)
			{
				// Text_Players holds the nickname only in Find mode. Lobby mode writes the counts
				// into it afterwards.
				newBtn.transform.Find("Text_Players").GetComponent<Text>().text = playerName;
			}
			newBtn.transform.Find("Text_Map").GetComponent<Text>().text = levelName;
			newBtn.transform.Find("Text_Mode").GetComponent<Text>().text = levelTxt;
			newBtn.transform.SetParent(splashUI.roomBtnsParentTF, false);
			if (newBtn.GetComponent<PointerEventsController>() == null)
			{
				newBtn.AddComponent<PointerEventsController>();
			}
			return accountRoomBtn(newBtn);
		}
		private void joinRoom(string _roomName, string _chosenMapName, int _roomMinLevel, int _roomMaxLevel)
		{
			pIsHost = false;
			chosenRoomName = _roomName;
			// Stores the joined room's level limits so the next scene can read them. The values
			// are printed for logging.
			chosenRoomMaxLevel = _roomMaxLevel;
			print("Joining Room MaxLevel: " + chosenRoomMaxLevel);
			chosenRoomMinLevel = _roomMinLevel;
			print("Joining Room MinLevel: " + chosenRoomMinLevel);
			Game.chosenMapName = _chosenMapName;
			// Stats are updated before the scene change that follows.
			phpLogin.updateXPstats();
			if (g.hasGarage)
			{
				loadLevel("Garage");
			}
			else
			{
				loadChosenMap();
			}
		}
		public void setTab(string newTab)
		{
			curTab = newTab;
			menuMode = newTab;
			// Lets setTab run before Start has cached SplashUI.s.
			if (!splashUI)
			{
				splashUI = SplashUI.s;
			}
			// Both listing and create panels are hidden first, so at most one of them ends up
			// active.
			splashUI.panel_RoomListing.SetActive(false);
			splashUI.panel_createRoom.SetActive(false);
			switch (newTab)
			{
			case "CreateRoom":
				splashUI.panel_createRoom.SetActive(true);
				break;
			case "Lobby":
				splashUI.panel_RoomListing.SetActive(true);
				// Clears the buttons because Lobby and Find key their buttons differently.
				mgExtensions.DestroyChildren(splashUI.roomBtnsParentTF);
				break;
			case "Garage":
				Game.chosenMapName = "Splash";
				chosenMapName = Game.chosenMapName;
				loadLevel("Garage");
				break;
			case "Profile":
				Game.chosenMapName = "Splash";
				chosenMapName = Game.chosenMapName;
				// A player with no saved avatar gets a random configuration before the Profile
				// scene loads.
				if (PlayerPrefs.GetString(MTAvatar.prefName).Length == 0)
				{
					PlayerPrefs.SetString(MTAvatar.prefName, mgNetPlayer.getRndAvatarConfig());
				}
				loadLevel("Profile");
				break;
			case "Find":
				mgExtensions.DestroyChildren(splashUI.roomBtnsParentTF);
				break;
			case "Leaders":
				StartCoroutine(ShowLeaders());
				break;
			case "News":
				StartCoroutine(ShowNews());
				break;
			}
			// Calling updateGUI right away shows the new tab without waiting up to a second for
			// the repeating call.
			splashUI.updateUI();
			updateGUI();
		}
		private void OnGUI()
		{
			// The skin is set before the early return, so it applies even when nothing is drawn.
			GUI.skin = customSkin;
			if (hideGUI || (g.isInLobby && !phpLogin.logged))
			{
				return;
			}
			GUI.skin.textArea.alignment = TextAnchor.UpperLeft;
			GUI.skin.verticalScrollbar.fixedWidth = 15f;
			GUI.skin.label.fixedHeight = 0f;
			// activeStyle is rebuilt on every OnGUI call.
			activeStyle = new GUIStyle(GUI.skin.button);
			activeStyle.normal.background = btnActiveTex;
			activeStyle.hover.background = btnActiveHoverTex;
			if (Game.upgradesEnabled && !loadingLevel && g.isInGarage)
			{
				if (!Game.curChoiceLocked)
				{
					// The styles are built only on the first garage frame. guiInited is never
					// cleared afterwards.
					if (!guiInited)
					{
						guiInited = true;
						style_bigBucks = GUI.skin.GetStyle("bigBucks");
						style_smallBucks = GUI.skin.GetStyle("smallBucks");
						style_minus.normal.background = statsBtnMinusNorm;
						style_minus.onActive.background = null;
						style_minus.onFocused.background = null;
						style_minus.hover.background = statsBtnMinusOV;
						style_plus.normal.background = statsBtnPlusNorm;
						style_plus.onActive.background = null;
						style_plus.onFocused.background = null;
						style_plus.hover.background = statsBtnPlusOV;
					}
					GUI.Label(new Rect(0f, 0f, 1060f, 600f), statsBG);
					GUI.Label(new Rect(motorBucksLabelPos.x + 20f, motorBucksLabelPos.y - 35f, 300f, 100f), carName);
					GUI.Label(new Rect(motorBucksLabelPos.x, motorBucksLabelPos.y, 300f, 100f), "$" + phpLogin.curMotorBucks, style_bigBucks);
					// Levels are read from PlayerPrefs keys made of login, car number and a
					// 1-based stat number. Stat 3 of car 2 uses the login plus ".2.3", and a
					// missing key reads as 0.
					int[] levels = new int[Game.totalUpgrades];
					for (int stat = 1; stat <= Game.totalUpgrades; stat++)
					{
						string key = phpLogin.formLogin + "." + Game.chosenCarNum + "." + stat;
						levels[stat - 1] = PlayerPrefs.GetInt(key);
						if (levels[stat - 1] > 0)
						{
							playerHasUpgradedBefore = true;
						}
					}
					for (int stat = 1; stat <= Game.totalUpgrades; stat++)
					{
						string key = phpLogin.formLogin + "." + Game.chosenCarNum + "." + stat;
						int level = levels[stat - 1];
						// statsDots must hold an entry for every level from 0 up to
						// Game.maxUpgradeLevelPerStat.
						Texture image = statsDots[level];
						Rect position = new Rect(statsDotsPosStart.x, statsDotsPosStart.y + (stat - 1) * statsDotsYspace, statsDotsDim.x, statsDotsDim.y);
						GUI.Label(position, image);
						position.y -= 10f;
						position.x += statsDotsDim.x - 10f;
						// cost is the price of the next level, and refund is what the current
						// level cost. At level 2, plus charges costForUpgrade(2) and minus returns
						// costForUpgrade(1).
						int cost = Game.costForUpgrade(level);
						int refund = 0;
						if (level > 0)
						{
							refund = Game.costForUpgrade(level - 1);
						}
						string costTxt = "$" + cost;
						if (level >= Game.maxUpgradeLevelPerStat)
						{
							costTxt = "Maxed";
						}
						GUI.Label(position, costTxt, style_smallBucks);
						Rect minusRect = new Rect(position.x + minusBtnPos.x, position.y + minusBtnPos.y, statsBtnMinusOV.width, statsBtnMinusOV.height);
						// Changes are written straight to PlayerPrefs, and the levels array is
						// picked up again on the next OnGUI call.
						if (level > 0 && GUI.Button(minusRect, string.Empty, style_minus))
						{
							PlayerPrefs.SetInt(key, level - 1);
							phpLogin.curMotorBucks += refund;
						}
						Rect plusRect = new Rect(minusRect.x + minusRect.width, minusRect.y, statsBtnPlusOV.width, statsBtnPlusOV.height);
						// Plus shows only when the player can afford it and the stat is below the
						// maximum; at the maximum the label reads "Maxed".
						if (phpLogin.curMotorBucks >= cost && level < Game.maxUpgradeLevelPerStat && GUI.Button(plusRect, string.Empty, style_plus))
						{
							PlayerPrefs.SetInt(key, level + 1);
							phpLogin.curMotorBucks -= cost;
						}
					}
				}
				// The garage screen replaces all other GUI, even when the choice is locked and
				// nothing is drawn.
				return;
			}
			if (!Game.isSinglePlayer)
			{
				if (!PhotonNetwork.connected)
				{
					GUI.Label(new Rect(Screen.width / 2 - 100, Screen.height / 2, 300f, 40f), "... Connecting To Network ...");
				}
				// While attemptingToConnect is set, only the connecting label is drawn.
				if (attemptingToConnect)
				{
					return;
				}
				if (!PhotonNetwork.connected)
				{
					// Each disconnected frame outside the wait starts waitForConnect again, which
					// blocks this path for about two seconds.
					ShowConnectingGUI();
					return;
				}
				// Nothing is drawn in the lobby once inside a Photon room.
				if (PhotonNetwork.room != null)
				{
					return;
				}
			}
			if (!loadingLevel && g.isInLobby)
			{
				// lobbyX is a fraction of screen width. The area is centered vertically and moved
				// 50 pixels down.
				Rect lobbyRect = new Rect(lobbyX * Screen.width, Screen.height / 2 - lobbyHeight / 2f + 50f, lobbyWidth, lobbyHeight);
				GUILayout.BeginArea(lobbyRect);
				GUILayout.Space(5f);
				GUILayout.BeginHorizontal();
				GUILayout.Label(string.Empty, GUILayout.Width(leftColWidth));
				GUILayout.EndHorizontal();
				GUILayout.EndArea();
			}
		}
		private void ShowConnectingGUI()
		{
			GUILayout.BeginArea(new Rect((Screen.width - 400) / 2, (Screen.height - 300) / 2, 400f, 300f));
			GUILayout.Label("Connecting to server...");
			StartCoroutine(waitForConnect());
			GUILayout.EndArea();
		}
		/// <summary>
		/// An empty map name falls back to the first level.
		/// </summary>
		public void loadChosenMap()
		{
			if (Game.chosenMapName.Length == 0)
			{
				Game.chosenMapName = Game.levelNames[0];
			}
			print("loadChosenMap: Game.chosenMapName=" + Game.chosenMapName);
			loadLevel(Game.chosenMapName);
		}
		public void loadLevel(string mapName)
		{
			// loadingLevel is never cleared here, so after the first call this instance ignores
			// later requests.
			if (!loadingLevel)
			{
				chosenMapName = mapName;
				loadingLevel = true;
				// Hides the room listing and shows the loading object when SplashUI exists, then
				// loads the scene by name.
				if (SplashUI.s)
				{
					if (SplashUI.s.panel_RoomListing)
					{
						SplashUI.s.panel_RoomListing.SetActive(false);
					}
					SplashUI.s.loadingObj.SetActive(true);
				}
				SceneManager.LoadScene(mapName);
			}
		}
		private IEnumerator ShowLeaders()
		{
			if (!wwwBusy_ShowLeaders)
			{
				wwwBusy_ShowLeaders = true;
				WWW www = new WWW(phpLogin.URL_getLeaders);
				// Checks every 0.2 seconds until the request finishes.
				while (!mgExtensions.isFinished(www))
				{
					yield return new WaitForSeconds(0.2f);
				}
				// On error the previous leaders array and panel are left as they were.
				if (mgExtensions.hasError(www))
				{
					print("www error: " + www.error + ":" + www.text);
				}
				else
				{
					// The response is a '~'-separated list of comma-separated leader entries.
					leaders = www.text.Split('~');
					updateLeadersPanel();
				}
				www.Dispose();
				wwwBusy_ShowLeaders = false;
			}
		}
		private IEnumerator ShowNews()
		{
			// The placeholder text stays until the request ends in either the news text or the
			// error message.
			splashUI.newsText.text = "\n...Connecting...";
			WWWForm form = new WWWForm();
			// The request posts the login hash and a callback field naming the server action.
			form.AddField("hash", phpLogin.hash);
			form.AddField("callback", "getNews");
			UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpPath + "callback.php", form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			// On error the coroutine disposes the request and ends.
			if (mgExtensions.hasError(www))
			{
				splashUI.newsText.text = www.error + "\n(Sorry)\n Cannot connect at this time.\nPlease try again later.";
				www.Dispose();
				yield break;
			}
			splashUI.newsText.text = mgExtensions.text(www);
			www.Dispose();
		}
		private IEnumerator waitForConnect()
		{
			// Sets the flag that OnGUI checks, and clears it after two seconds.
			attemptingToConnect = true;
			yield return StartCoroutine(wait(2f));
			attemptingToConnect = false;
		}
		private IEnumerator wait(float delay)
		{
			// Checks Time.time every 0.1 seconds, so the wait can run up to one step past the
			// delay.
			float timer = Time.time + delay;
			while (Time.time < timer)
			{
				yield return new WaitForSeconds(0.1f);
			}
		}
	}
}
