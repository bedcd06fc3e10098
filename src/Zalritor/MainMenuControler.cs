/*
 * Runs the main menu by switching which panel is active and by setting up single-player or
 * multiplayer mode. Start reads the phpLogin state: a logged-in player whose
 * Game.returnToLobbyState is "offline" or "online" goes straight into that mode. Otherwise the
 * side panels are moved left by their own width and the main panel becomes current. setCPanel
 * shows the new panel, puts it at x = 0 and hides the previous one in a single step, and cPanel
 * tracks the visible panel. Online play without a login starts a phpLogin and polls until it
 * succeeds before showing the multiplayer map panel.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
namespace Zalritor
{
    public class MainMenuControler : MonoBehaviour {
	public RectTransform mainPanel;
	public RectTransform mapPanel;
	public RectTransform mapPanelMP;
	public RectTransform msgPanel;	
	public RectTransform loadingMsgPanel;
	public RectTransform settingsPanel;
	public RectTransform loadPanel;
	public RectTransform namePanel;
	public RectTransform cPanel;
	RectTransform fromPanel;
	RectTransform toPanel;
	bool _isAnimating;
	public bool isAnimating
	{
		get
		{
			return _isAnimating;
		}
	}
	
		public MainMenu mainMenu;
		
		
		public void Start()
		{

		//test login:
		bool needsLogin = false;
		if (phpLogin.logged)
		{
			if (Game.returnToLobbyState == "offline")
			{
				startSingleplayerGame();
			}
			else if (Game.returnToLobbyState == "online")
			{
				startOnlineGame();
			}
			else
			{
				mainPanel.gameObject.SetActive(true);
			}
			needsLogin = true;
			// Returning here skips the panel positioning and the reset of returnToLobbyState, so
			// the chosen mode is kept.
			return;
		}
		
		if (PlayerPrefs.GetString("name", string.Empty) != string.Empty && phpLogin.formNickname != string.Empty)
		{
			print("HURRAY!  YOU HAVE ALREADY CREATED AN ACCOUNT!");
			phpLogin.assignLogin(PlayerPrefs.GetString("name"), phpLogin.formNickname);
			needsLogin = true;
			
			
		}
		
		
		Game.returnToLobbyState = string.Empty;
		
		
		// Each panel sits one width to the left, out of view, until setCPanel moves it to x = 0.
		loadPanel.localPosition = new Vector3(-loadPanel.rect.width, 0, 0);
		settingsPanel.localPosition = new Vector3(-settingsPanel.rect.width, 0, 0);
		namePanel.localPosition = new Vector3(-namePanel.rect.width, 0, 0);
		
		cPanel = mainPanel;
		if (!needsLogin)
		{
			print ("DEPRECATED:  InteropEventDispatcher > dispatchShowNameInputEvent()");
			
		}
		else
		{
			mainPanel.gameObject.SetActive(true);
		}
	}
	
	public void startSingleplayerGame()
	{
		print ("startSingleplayerGame");
		Game.returnToLobbyState = "offline";
		Game.isSinglePlayer = true;
		Game.upgradesEnabled = true;
		setCPanel(mapPanel);
	}
	public void startOnlineGame()
	{
		print ("startOnlineGame");
		Game.returnToLobbyState = "online";
		Game.isSinglePlayer = false;
		Game.upgradesEnabled = false;
		Game.chosenPhase = 1;
		
		
		
		if (phpLogin.logged)
		{
			setCPanel(mapPanelMP);
		}
		else
		{
			setCPanel(loadingMsgPanel);
			phpLogin.formPassword = phpLogin.formNickname;
			GameObject.Find("Photon").GetComponent<phpLogin>().startLogin();
			StartCoroutine(openMapPanelAfterLogin());
		}
	}
	IEnumerator openMapPanelAfterLogin()
	{
		float timeWaited = 0;
		// Polls every 0.1 s; after about 50 polls, or 5 s of counted time, without a login it goes
		// back to the main panel.
		while (!phpLogin.logged)
		{
			timeWaited += 0.1f;
			if (timeWaited > 5)
			{
				setCPanel(mainPanel);
				yield break;
			}
			yield return new WaitForSeconds(0.1f);			
		}
		
		setCPanel(mapPanelMP);	
	}
	
	void backToMenuButtonClicked()
	{
		setCPanel(mainPanel);
	}
	public void showConnectError(string msg)
	{
		
		
		print("TODO showConnectError:" + msg);
		setCPanel(msgPanel);
	}
	
	void doShowNameInput()
	{
		setCPanel(namePanel);
	}
	
	public void queueLoadLevel(string levelName, float _delay)
	{
		// Loads the scene by name after _delay seconds, using a coroutine on this component.
		StartCoroutine(startLoadLevel(levelName, _delay));
	}
	
	IEnumerator startLoadLevel(string levelName, float _delay)
	{
		
		// Waiting the timer for start the game.
		yield return new WaitForSeconds(_delay);
		
		SceneManager.LoadScene(levelName);
	}
	

	public void setCPanel(RectTransform panel)
	{
		if (_isAnimating)
			return;
		if (panel == null)
		{
			print ("WARNING: panel is null> " + panel);
			return;
		}
		fromPanel = cPanel;
		toPanel = panel;
		toPanel.gameObject.SetActive(true);
		setSettingsXValue(0);
		doneAnim();
	}
	void setMainXValue(float val)
	{
		fromPanel.localPosition = new Vector3(val, 0, 0);
		
	}
	void setSettingsXValue(float val)
	{
		toPanel.localPosition = new Vector3(val , 0, 0);
	}
	
	void doneAnim()
	{
		
		_isAnimating = false;
		// The previous panel is hidden only after setCPanel has activated the target.
		cPanel.gameObject.SetActive(false);
		cPanel = toPanel;
	}
	
	
}
}
