using System.Collections;
using System.Collections.Generic;
using System;

using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace Zalritor {

	public class phpLogin : MonoBehaviour {

		public static UnityEvent OnLoggedOut = new UnityEvent();
		public UnityEvent OnBecameLogged = new UnityEvent();

		public static bool logged {
			get{
				return _logged;
			}
			private set {
				if( !value && _logged)
					OnLoggedOut.Invoke();
				_logged = value;
				if( ! _logged)
					PhotonNetwork.Disconnect();
				print ("set _logged="+_logged);
			}
		}
		private static bool _logged = false;
		public static string loggedWithIP = string.Empty;
		public static bool isGuest = false;
		public static bool lockForms = false;
		public bool playAsGuestEnabled = true;
		public Rect playasguestBtnRect =   new Rect (0, 135, 300, 28);
		public Rect quitBtnRect =   new Rect (0, 145, 300, 28);
		public bool countryDataEnabled = true;
		public int width = 250;
		public int formTextWidth = 300;    
		public int height = 170;
		public static bool useIdNet = false;
		public float statusBoxX = 1.00f;
		public float statusBoxXidnet = 1.14f;
		public float statusBoxY = 0.5f;
		public static int curXP = 0;
		public static int initXP = 0;
		public static int updateXPstats_prevXP = -1;
		public static bool chatBanned = false;

		public static string formLogin = string.Empty;
		public static string formServer = "Public";
		public static string formNickname = string.Empty;
		public static string formPassword = string.Empty;
		public static string hash = "<LOGIN_HASH_PLACEHOLDER>";
		public static string savedLogin = string.Empty;
		[HideInInspector] public bool newIdNetAccount = false;
		public string guiMode = "login";
		[HideInInspector] public string formText = string.Empty;

		public static int curLevel = 0;
		public static int curRank = 0;
		public static int xp = 0;
		public static int xpNeeded = 0;
		public static int curMotorBucks = 0;
		public static int totalMotorBucks = 0;
		public static int curBeldatroBucks = 0;
		public static int playerIDnum = 0;        //unique id to add to names to insure same username differentation
		private int minPasswordLength = 5;
		private string assignNickname = string.Empty;

		Game g;
		public float PanelX;
		public float PanelY;

		public MainMenuControler mainRef;
		public GUISkin customSkin; 

		public static string phpPath;
		public static string phpChatPath;
		public static string URL_reportPlayer;
		public static string URL_playerUpdate;
		public static string URL_getLeaders;
		public static string URL_getRank;
		public static string URL_playerSetCountryCode;
		WWW www;

		public static string disconnectCause = string.Empty;
		public static phpLogin _phpLogin;
		public static SplashUI splashUI;
		public static phpLogin s;
		private bool loggingDisconnect = false;
		private bool waitingForPhotonConnect = false;
		int cPhotonConnectAttempt = 0;
		float timeOfLastLoginAttempt = 0;

		//BLOCKS
		[System.NonSerialized] public PlayerChatBlockData playerChatBlockData;
		public struct PlayerChatBlockData{
			public string blockedIPs;
			public string blockedLogins;
		}
		public static List<string> blockedIPs = new List<string>();
		public static List<string> blockedLogins = new List<string>();

		private IEnumerator LogDisconnect(){
			loggingDisconnect = true;
			print("LOGGING DISCONNECT: "+disconnectCause);
			WWWForm form = new WWWForm();
			#if !UNITY_WEBGL
				bool isPC = true;
			#else
				bool isPC = false;
			#endif
			form.AddField("gameVersion", (isPC) ? "PC"+"-"+Game.displayVersion : "WebGL"+"-"+Game.displayVersion );
			form.AddField("formLogin", formLogin);
			form.AddField("formNickname", formNickname);
			form.AddField("cause", disconnectCause);
			var www = UnityWebRequest.Post( phpPath+"log.php", form);
			yield return www.SendWebRequest();
			string response = www.text();
			if(www.hasError())
				print("www.error="+www.error+"   :   response="+response);
			else{
				print("SUCCESSFULLY LOGGED DISCONNECT: "+disconnectCause);
				disconnectCause = string.Empty;
			}
			www.Dispose();
			yield return new WaitForSeconds(1);
			loggingDisconnect = false;
		}

		void Awake(){
			phpLogin.formServer = "Public";
			s = this;
			useIdNet = false;
			phpPath = Game.phpServer+"games/"+Game.title+"/"+Game.phpFolder+"/";

			phpChatPath = phpPath;
			URL_reportPlayer = phpPath+"reportPlayer.php";
			URL_playerUpdate = phpPath+"playerUpdate.php";
			URL_getLeaders = phpPath+"getLeaders.php";
			URL_getRank = phpPath +  "getRank.php";
			URL_playerSetCountryCode = phpPath+"playerSetCountryCode.php";
			guiMode = "login";
			newIdNetAccount = false;

			_phpLogin = FindObjectOfType(typeof(phpLogin)) as phpLogin;
			splashUI = FindObjectOfType(typeof(SplashUI)) as SplashUI;
			if(useIdNet)
				guiMode = "loginIDNET";
			g = Game.s;
		}

		void Start(){
			init();
		}

		void becomeLogged(){
			logged = true;
			if( splashUI ){
				splashUI.updateUI();
				splashUI.showLobby();
			}
			OnBecameLogged.Invoke();
		}

		public void init(){
			if(Game.isSinglePlayer){
				
				logged = true;
				print("logged="+logged);
				phpLogin.isGuest = true;
			} else {
				showWelcome();
			}

			if( ! useIdNet && loggedWithIP.Length == 0)
				phpLogin.formLogin = PlayerPrefs.GetString("savedLogin");

			assignNickname = "Noob "+UnityEngine.Random.Range(1,9999);
			PhotonNetwork.playerName = assignNickname;
			if(phpLogin._logged)
				SuperChat.s.startAddLobbyPlayer();
		}

		 void showWelcome(){
			formText = "\nWelcome to "+Game.title+" !";
		}


		void FixedUpdate(){
			if( ! logged)
				return;

			if(Game.isSinglePlayer)
				return;

			if( ! loggingDisconnect && disconnectCause.Length > 0){
				StartCoroutine(LogDisconnect());
				return;
			}

			if(!PhotonNetwork.connected){
				cPhotonConnectAttempt ++;
				if(cPhotonConnectAttempt == 700){
					if(PhotonNetwork.connectionState != ConnectionState.Disconnecting)
						PhotonNetwork.Disconnect();
					SceneManager.LoadScene("Splash");
				}else{
					if(PhotonNetwork.connectionState != ConnectionState.Connecting && 
					PhotonNetwork.connectionState != ConnectionState.InitializingApplication &&
					PhotonNetwork.connectionState != ConnectionState.Disconnecting){
						if(!(cPhotonConnectAttempt > 1 && cPhotonConnectAttempt%30 != 0)){
							print ("formServer = "+formServer);
							if(PhotonNetwork.connectionState == ConnectionState.Disconnected){
								PhotonNetwork.ConnectUsingSettings(  (formServer == "Public"  )    ? Game.gameVersion   :  formServer   );
							}
						}
					}
				}
			} else {
				cPhotonConnectAttempt = 0;
			}
		}

		public void initializeIDnetUser(string _email, string _nickname){
			formText = "\n...Connecting...";
			formLogin = _email;
			formPassword = _email;
			formNickname = _nickname;
			PlayerPrefs.SetString("nickname", _nickname);
			StartCoroutine(Login());
		}

		// on-screen form entry system
		void OnGUI() {
			if(Game.isSinglePlayer)
				return;

			if(logged){
				if(!PhotonNetwork.connected){
					waitingForPhotonConnect = true;
					formText = "\n"+PhotonNetwork.connectionState;
					return;
				}else{
					cPhotonConnectAttempt = 0;
					if(waitingForPhotonConnect){
						waitingForPhotonConnect = false;
						showWelcome();
					}
				}
				return;
			}

			bool pressedEnter = (Event.current.type == EventType.KeyDown && Event.current.keyCode == KeyCode.Return);

			GUI.depth = 1;
			GUI.skin = customSkin; 

			GUIStyle templateStyle;

			float statusBoxXpos = this.statusBoxX;

			Rect formTextRect = new Rect((Screen.width * (float)statusBoxXpos - formTextWidth)/2, (Screen.height)*statusBoxY+height, formTextWidth, (height/3));
			GUILayout.BeginArea(formTextRect);
				GUI.skin.textArea.alignment = TextAnchor.UpperCenter; 
				GUILayout.TextArea( formText, GUILayout.Width(formTextWidth), GUILayout.Height((height/3))  );
			GUILayout.EndArea();

			if(lockForms)
				return;

			GUI.skin.textArea.alignment = TextAnchor.UpperLeft; 

			GUILayout.BeginArea (new Rect(PanelX+((Screen.width - width)/2),PanelY+(Screen.height)*statusBoxY, width, height));
				GUILayout.BeginVertical();
	
					switch (guiMode) {
						case "login":
							GUILayout.Space(20);
							if(useIdNet){
								GUILayout.Space(100);
								if(playAsGuestEnabled)
									formText = "\nPlease Login or Play As Guest";
								else
									formText = "\nPlease Login";
							}else{
								GUILayout.BeginHorizontal(); 
									GUILayout.Label("Login:",  GUILayout.Width(width/2)); 
									formLogin = GUILayout.TextArea(formLogin, 24);
									formLogin = System.Text.RegularExpressions.Regex.Replace(formLogin, "[^a-zA-Z0-9_ ]", string.Empty);
								GUILayout.EndHorizontal();
								GUILayout.BeginHorizontal(); 
									GUILayout.Label("Pass:",  GUILayout.Width(width/2)); 
									formPassword = GUILayout.PasswordField(formPassword, "*"[0], 24);
									formPassword = System.Text.RegularExpressions.Regex.Replace(formPassword, "[^a-zA-Z0-9 ]", string.Empty);
								GUILayout.EndHorizontal();
								// server 
								GUILayout.BeginHorizontal(); 
									GUILayout.Label("Server:",  GUILayout.Width(width/2)); 
									formServer = GUILayout.TextArea(formServer, 12);
									formServer = System.Text.RegularExpressions.Regex.Replace(formServer, "[^a-zA-Z0-9 ]", string.Empty);
								GUILayout.EndHorizontal();
								GUILayout.BeginHorizontal(); 
									// new account button
									if( GUILayout.Button("New Account", GUILayout.Width(width/2))) {
										guiMode = "newAccount";
										formText = "\nEnter a new Login and Password.";
									}
									// sign in button
									if (pressedEnter || GUILayout.Button ("Sign In")) {
										if(formPassword.ToCharArray().Length <= 3){
											formText = "\nPlease enter your Password!";
										} else {
											StartCoroutine(Login());
										}
									}
								GUILayout.EndHorizontal();
							}
							if(playAsGuestEnabled){
								if(formPassword.ToCharArray().Length == 0){
									GUILayout.Space(20);
									templateStyle = GUI.skin.button;
									if(!useIdNet && GUI.Button(playasguestBtnRect, "Play as Guest")) {
										playAsGuest();
									}
								}
							}
							break;
						case "newAccount":
							GUILayout.Space(10);
							GUILayout.BeginHorizontal(); 
								GUILayout.Label("Login:",  GUILayout.Width(width/3)); 
								formLogin = GUILayout.TextArea(formLogin, 24);
								formLogin = System.Text.RegularExpressions.Regex.Replace(formLogin, "[^a-zA-Z0-9 ]", string.Empty);
							GUILayout.EndHorizontal();
							GUILayout.BeginHorizontal(); 
								GUILayout.Label("Pass:",  GUILayout.Width(width/3)); 
								formPassword = GUILayout.TextArea(formPassword, 24);
								formPassword = System.Text.RegularExpressions.Regex.Replace(formPassword, "[^a-zA-Z0-9 ]", string.Empty);
							GUILayout.EndHorizontal();
							GUILayout.BeginHorizontal(); 
								GUILayout.Label("Nickname:",  GUILayout.Width(width/3)); 
								assignNickname = GUILayout.TextArea(assignNickname, g.nicknameMaxChars);
								if(GUI.changed && assignNickname.Length > 1){
									assignNickname = Badwords.CleanNickname(assignNickname);
									if(assignNickname.Length == 0)
										assignNickname = string.Empty;
									else{
										string tmpNick = assignNickname.Trim();
										if(tmpNick.Length < 3){
											tmpNick = "-"+assignNickname+"-";
										}
										formNickname = tmpNick;
										PlayerPrefs.SetString("nickname", tmpNick);
									}
								}
							GUILayout.EndHorizontal();
							GUILayout.Space(20);
							GUILayout.BeginHorizontal(); 
								//Cancel Button
								if(GUILayout.Button("Cancel")){
									formText = "\nPlease Login or Create an Account";
									guiMode = "login";
								}
								// create account button
								if(GUILayout.Button("Create Account")){
									if(formPassword.ToCharArray().Length < minPasswordLength){
										formText = "PROBLEM!\nPassword must be at least "+minPasswordLength+" characters!";
									} else {
										StartCoroutine(Login());
									}
								}
							GUILayout.EndHorizontal();
							break;
					}

				GUILayout.EndVertical();
			GUILayout.EndArea();
		}

		public void playAsGuest(){
			curXP = 0;
			formLogin = string.Empty;
			formPassword = string.Empty;
			lockForms = true;
			isGuest = true;
			StartCoroutine(Login());
		}

		public void startLogin(){
			StartCoroutine(Login());
		}

		IEnumerator Login() {
			formText = "\n...Connecting...";
			if(logged){
				print("WARNING:  Already logged in!  (ABORT)");
				splashUI.updateUI();
				splashUI.showLobby();
				yield break;
			}
			lockForms = true;
			if(guiMode != "newAccount"){
				while(timeOfLastLoginAttempt > 0 && (Time.time) - timeOfLastLoginAttempt < 5){		//limit Login() attempts to MINIMUM 5 SECONDS!
					print("WAITING FOR 5 SECONDS BEFORE CALLING ANOTHER LOGIN()...");
					formText = "\n...Connecting...";
					yield return new WaitForSeconds(1);
				}
			}
			timeOfLastLoginAttempt = Time.time;
			
			WWWForm form = new WWWForm();

			form.AddField("hash", hash);
			#if !UNITY_WEBGL
				bool isPC = true;
			#else
				bool isPC = false;
			#endif
			form.AddField("gameVersion", (isPC) ? "PC"+"-"+Game.displayVersion : "WebGL"+"-"+Game.displayVersion );
			if(isGuest){
				form.AddField("formLogin", "Guest");
				form.AddField("formPassword", "Guest");
				form.AddField("requestNickname", "1");	//reserve guest nickname!
			} else {
				form.AddField("formLogin", formLogin);
				form.AddField("formPassword", formPassword);
				form.AddField("formNickname", formNickname);
				print ("AddField:formNickname="+formNickname);
			}

			if(newIdNetAccount){
				form.AddField("guiMode", "newAccount");
				newIdNetAccount = false;
			}else
				form.AddField("guiMode", guiMode);


			UnityWebRequest www = UnityWebRequest.Post( phpPath+"playerLogin.php", form);
			yield return www.SendWebRequest();
			print("www.downloadHandler.text="+www.downloadHandler.text);
			lockForms = false;
	
			string response = www.text();
			if(response.Contains("inform-")){
				response = response.Replace("inform-", "");
				formText = response;
				www.Dispose();
				yield break;	//exit function
			}

			if( www.hasError() ){
				print("www.error="+www.error+"   :   www.text()="+www.text());
				formText = "Cannot Connect! (Sorry)\nEmail support at: support@studio-help.example\n";
				www.Dispose();
				yield break;
			}else{
				if(readSavedPlayerData(www.text())){
					if(loggedWithIP.Length == 0)          //NOT IP logged in now!
						PlayerPrefs.SetString("savedLogin", formLogin);
					if(formNickname.Length > 0)
						formText = "Welcome Back, "+formNickname+"!";
					else
						formText = string.Empty;
					formText += "\n\n...Connecting...";
					lockForms = true;
					yield return new WaitForSeconds(1);

					if(isGuest){
						if(www.text().Length >= 7){	//successful IP
							www.Dispose();
							formLogin = loggedWithIP;
							formPassword = loggedWithIP;
							Game.login = loggedWithIP;
							yield return StartCoroutine(getChatBlocks());
							becomeLogged();
							isGuest = false;
							timeOfLastLoginAttempt = 0;		//override wait for 5 seconds
						}else{
							if(www.text() == "banned"){
								formText = "PROBLEM!\nYou have been banned!\nContact: support@studio-help.example";
								isGuest = false;
								logged = false;
								loggedWithIP = string.Empty;
								lockForms = true;
								yield break;
							}else{
								print("WARNING: www.text()=="+www.text());
								loggedWithIP = string.Empty;
							}
						}
					} else {
						isGuest = false;
						Game.login = formLogin;
						yield return StartCoroutine(getChatBlocks());
						becomeLogged();
					}
					updateXPstats();

					StartCoroutine(savePlayerCountryCode());

					SuperChat.s.startAddLobbyPlayer();

					if( splashUI ){
						splashUI.updateUI();
						splashUI.showLobby();
					}
				}else{
					print("readSavedPlayerData returned false!");
					print("formNickname="+formNickname);
					switch(www.text()){
						case "banned":
							formText = "PROBLEM!\nYou have been banned!\nContact: support@studio-help.example";
							isGuest = false;
							logged = false;
							loggedWithIP = string.Empty;
							lockForms = true;
							www.Dispose();
							yield break;
						case "missingLoginOrPass":
							formText = "PROBLEM!\nYou must enter your Login and Password!";
							break;
						case "wrongPassword":
							formText = "PROBLEM!\nYour Login or Password is wrong!";
							formPassword = string.Empty;
							break;
						case "noAccount":
							if(useIdNet){
								print ("noAccount, so Create new account:"+formLogin+":"+formNickname);
								guiMode = "newAccount";
								www.Dispose();
								startLogin();
								yield break;	//end function immediately
							}else{
								formPassword = string.Empty;
								formText = "PROBLEM!\nWe cannot find that Login.\nHave you created an account?";
							}
							break;
						case "createdIPAccount":
							guiMode = "login";
							isGuest = false;
							www.Dispose();
							StartCoroutine(Login());
							yield break;	//eliminates any following code
						case "createdAccount":
							formText = "\nWelcome To "+Game.title+"!";
							PlayerPrefs.SetString("savedLogin", formLogin);
							PlayerPrefs.SetString("nickname", formNickname.Trim() );
							curXP = 0;
							if( ! string.IsNullOrEmpty(formLogin))
								PhotonNetwork.playerName = formLogin;
							lockForms = true;
							yield return new WaitForSeconds(1);
							becomeLogged();
							isGuest = false;
							updateXPstats();

							StartCoroutine(savePlayerCountryCode());
							break;
						case "accountAlreadyExists":
							formText = "PROBLEM!\nThat Login ID already exists!\n(Please choose another)";
							break;	
						case "nicknameTaken":
							formText = "PROBLEM!\nNickname \""+formNickname+"\" already exists!\n(Please choose another)";
							formNickname = string.Empty;
							PlayerPrefs.SetString("nickname", string.Empty);
							break;
					}
				}
			}
			www.Dispose();
		}

		IEnumerator getChatBlocks(){
			WWWForm form2 = new WWWForm();
			form2.AddField("command", "getChatBlocks");
			form2.AddField("formLogin", formLogin);
			var www2 = UnityWebRequest.Post( phpPath+"chat.php", form2);
			yield return www2.SendWebRequest();
			string response = www2.text();
			if( www2.hasError() ){
				print("www.error="+www2.error+"   :   www.text()="+www2.text());
				formText = "Cannot Connect! (Sorry)\nEmail support at: support@studio-help.example\n";
				www2.Dispose();
				yield break;
			} 
			www2.Dispose();
			
			playerChatBlockData = JsonUtility.FromJson<PlayerChatBlockData>(response);
			
			string[] bIPs = playerChatBlockData.blockedIPs.Split('~');
			foreach(string ip in bIPs){
				if(ip.Length == 0)
					continue;
				if(blockedIPs.Contains(ip))
					continue;
				blockedIPs.Add(ip);
			}

			string[] bLogins = playerChatBlockData.blockedLogins.Split('~');
			foreach(string login in bLogins){
				if(login.Length == 0)
					continue;
				if(blockedLogins.Contains(login))
					continue;
				blockedLogins.Add(login);
			}
		}


		bool readSavedPlayerData(string webdata){
			curXP = 0;
			xp = 0;
			xpNeeded = 0;
			initXP = 0;
			curRank = 0;
			Game.curRank = curRank;
			curLevel = 0;
			Game.curPlayerLevel = curLevel;
			updateXPstats_prevXP = -1;

			PhotonNetwork.playerName = phpLogin.formLogin;		//replay fix for blank names during replays!

			char delimiter = "~"[0];
			string[] values = webdata.Split(delimiter);
			if(values.Length > 1){
				if(values[0] != null && values[0].Length > 0){
					if(isGuest){
						loggedWithIP = values[0];
						if(values.Length >= 3 && values[2].Length > 0){	//guest nickname
							assignNickname = values[2];
							values[2] = string.Empty;	//reset for next try
						}
						formNickname = assignNickname;
						PlayerPrefs.SetString("nickname",  assignNickname );
					}else{
						if(useIdNet)
							values[0] = formNickname;
						PlayerPrefs.SetString("nickname", values[0]);
						formNickname = values[0];
						print("values[0]="+values[0]);
					}
				}else
					print("WARNING!  nickname data is missing!");
				if(values.Length > 1 && values[1].Length > 0 ){
					initXP = int.Parse(values[1]);
					curXP = initXP;
					updateXPstats();
				}else{
					initXP = 0;
					print("honorPoints data is missing! RESET initXP="+initXP);
				}

				return true;
			}
			print("No Values found for:"+loggedWithIP);
			print("webdata="+webdata);
			print("values.Length="+values.Length);
			return false;
		}

		public static IEnumerator UpdateRank(){
			int rank = 0;
			WWWForm form = new WWWForm();
			if(phpLogin.formLogin.Length == 0 && phpLogin.loggedWithIP.Length > 0){      //IP logged in
				form.AddField("loginName", phpLogin.loggedWithIP);
			}else{      //login exists
				form.AddField("loginName", phpLogin.formLogin);
				print("getRank for: "+phpLogin.formLogin);
			}
		
			UnityWebRequest www = UnityWebRequest.Post(URL_getRank, form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();
			if(www.hasError()) {
				print(www.error);
			}else{
				string tmpStr = www.text();
				rank = int.Parse(tmpStr);
				www.Dispose();

				curRank = rank;
				Game.curRank = curRank;
				if(splashUI)
					splashUI.updateUI();
			}
		}	


		public static void logout(){
			formPassword = string.Empty;
			isGuest = false;
			logged = false;
			lockForms = false;
			initXP = 0;
			if(loggedWithIP.Length > 0){
				loggedWithIP = string.Empty;
				formLogin = string.Empty;
				savedLogin = null;
			}
			Game.login = string.Empty;
			_phpLogin.init();
			splashUI.init();
			_phpLogin.guiMode = "login";
		}

		public static void updateXPstats(){
			print("updateXPstats");
			if(phpLogin.formLogin == "Guest"){
				print("ABORT updateXPstats, waiting for formLogin...");
				return;
			}
			xp = curXP;
			xpNeeded = Game.calcXPNeededForNextLevel();
			curLevel = Game.calcLevel(xp);
				if(!Game.isSinglePlayer && curXP != updateXPstats_prevXP && _phpLogin!= null){
					_phpLogin.StartCoroutine(phpLogin.UpdateRank());
				}
				updateXPstats_prevXP = xp;

			int tmpCurLevel = curLevel;
			if(MainMenu.chosenRoomMaxLevel > -1 && tmpCurLevel > MainMenu.chosenRoomMaxLevel){
				print("Clamping Level to: MainMenu.chosenRoomMaxLevel: "+MainMenu.chosenRoomMaxLevel);
				tmpCurLevel = MainMenu.chosenRoomMaxLevel;
				if(Game.s.isInGarage) resetCurUpgrades();
			}
			totalMotorBucks = Game.startCash + Mathf.FloorToInt( (tmpCurLevel*(tmpCurLevel+1))/(float)2 ) * Game.bucksPerLevel;
			curMotorBucks = totalMotorBucks - getTotalBucksSpent();
			if(curMotorBucks < 0){
				Debug.LogError("OOPS: curMotorBucks = "+curMotorBucks);
				resetCurUpgrades();
				curMotorBucks = totalMotorBucks;
			}
			Game.curPlayerLevel = curLevel;
			if(Game.s && Game.s.client)
				Game.s.client.assignLevel(xp);

			if( splashUI ){
				splashUI.updateUI();
			}
		}

		public static int getTotalBucksSpent(){
			int sum = 0;
			for (int i=1; i <=Game.totalUpgrades; i++) {
				string settingName = (formLogin+"."+Game.chosenCarNum.ToString()+"."+i.ToString());    
				int newStart = 0;
				int upgradedValue = PlayerPrefs.GetInt(settingName);
				for(int j = (newStart + upgradedValue);  j > newStart  ; j--){
					sum += Game.costForUpgrade(j-1);
				}
			}
			return sum;
		}

		public static void resetCurUpgrades(){
			print (">>>>>>>>>>>> resetCurUpgrades <<<<<<<<<<<<<<");
			for(int i = 1; i<= Game.totalUpgrades; i++){
				for(int j=0;j<10;j++){
					string settingName2 = (formLogin+"."+j.ToString()+"."+i.ToString());
					PlayerPrefs.SetInt(settingName2, 0);
				}
			}
		}

		public static string getUpgradesTxt(){
			string outTxt = string.Empty;
			updateXPstats();	//refresh , in case logout has lost login data?

			for(int i=1; i<=Game.totalUpgrades; i++){
				string settingName = formLogin+"."+Game.chosenCarNum+"."+i;
				outTxt = outTxt+PlayerPrefs.GetInt(settingName)+".";
			}
			return outTxt;
		}

		public static int[] getUpgradesList(string upgradesTxt){
			int[] upgrades = new int[Game.totalUpgrades];
			for(int i=1; i<=Game.totalUpgrades; i++){
				string[] tmpArr = upgradesTxt.Split(new string[] {"."}, System.StringSplitOptions.None);
				string v_str = tmpArr[i-1];
				int v = int.Parse(v_str);
				upgrades[i-1] = v;
			}
			return upgrades;
		}

		private IEnumerator savePlayerCountryCode() {
			if( ! countryDataEnabled){
				yield break;
			}

			string countryCodeTxt = PlayerPrefs.GetString("CountryCode").Trim();
			if(countryCodeTxt.Length != 2){
				print("WARNING: countryCodeTxt:"+countryCodeTxt+" is missing.  (ABORT)");
				yield break;
			}
			
			WWWForm form = new WWWForm();
			if(loggedWithIP.Length > 0)      //IP logged in
				form.AddField("login", loggedWithIP);
			else      //login exists
				form.AddField("login", formLogin);
			form.AddField("countryCode", countryCodeTxt);

			UnityWebRequest www = UnityWebRequest.Post(URL_playerSetCountryCode, form);
			www.chunkedTransfer = false;
			www.useHttpContinue = false;
			yield return www.SendWebRequest();

			if(www.hasError()) {
				print("countryCode DB ERROR:"+www.error+":"+www.text());
			}
			www.Dispose();
			yield break;
		}

		public static void assignLogin(string name, string nick){
			print("assignLogin> name="+name+"  nick="+nick);
			if(Game.sponsor != "beldatro"){
				print("WARNING: sponsor is NOT beldatro!  assignLogin() assumes Beldatro login logix");
			}
			formNickname = nick;
			formPassword = nick;

			playerIDnum = PlayerPrefs.GetInt(name+nick+"-ID",0);
			if(playerIDnum == 0){
				playerIDnum = UnityEngine.Random.Range(100000,999999);
				PlayerPrefs.SetInt(name+nick+"-ID", playerIDnum);
			}

			PlayerPrefs.SetString("name", name);
			PlayerPrefs.SetString("nickname", nick);
			PhotonNetwork.playerName = nick;
			formLogin = string.Empty+name+nick+playerIDnum;
		}

	}

}
