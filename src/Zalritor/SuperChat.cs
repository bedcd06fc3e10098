/*
 * Runs a lobby chat and lobby player list by posting forms to "chat.php". A coroutine started in
 * Start polls every 5 or 10 seconds while logged in, fetching messages newer than lastMsgID along
 * with the nickname list. Each new message becomes a MsgBtn under msgBtnContainer, unless its IP
 * or login is blocked. Pressing Return in Update cleans, prefixes and posts the input text, then
 * polls again. Admin commands from a MsgBtn post to the server and, on success, destroy the
 * affected buttons. Login and logout events show or hide the panel.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using UnityEngine.UI;

namespace Zalritor
{
    /// <summary>
    /// One message record as returned by the getLobbyChat command. getLobbyChat copies each record
    /// field by field into a MsgBtn.
    /// </summary>
    [System.Serializable]
    class ChatData
    {
        public int id;
        public string   ip;
        public string   login;
        public string   nickname;
        public string   msg;
        public int      ban;
    }

    public class SuperChat : MonoBehaviour
    {
        private string myMsg = string.Empty;

        /// <summary>
        /// Assigned in Awake. If several instances exist, the last one to wake is kept.
        /// </summary>
        public static SuperChat s;
        public GameObject msgBtnContainer;
        public GameObject msgBtnPrefab;
        public GameObject chatPanel;
        public ScrollRect scrollRect;
        public InputField inputField;
        [System.NonSerialized] public List<MsgBtn> msgBtns = new List<MsgBtn>();
        [System.NonSerialized] public bool isAdmin;
        /// <summary>
        /// Highest message id seen; sent with each poll so the server returns only newer messages.
        /// Reset to 0 on logout, with the shown messages destroyed, so a new login reloads history.
        /// </summary>
        int   lastMsgID;
        /// <summary>
        /// Set while getLobbyChat runs, so startGetLobbyChat won't start an overlapping fetch that
        /// would send the same lastMsgID and could add the same messages twice.
        /// </summary>
        bool isGettingLobbyChat;
        float chatUpdateDelay;
        bool  inputHadText;
        /// <summary>
        /// The last scroll position recorded away from the top. constrainScrollbar restores it
        /// whenever the view reaches the top.
        /// </summary>
        float lastScrollPos;

        public string[] lobbyNicknames;

        /// <summary>
        /// Once set, this is never cleared in this class, so removeLobbyPlayer is posted at most
        /// once per instance.
        /// </summary>
        bool isRemovedFromLobby;



        void Awake()
        {
            s = this;
        }

        void Start()
        {
            // Polls every 10 s outside the lobby and every 5 s in it. The delay is set only here,
            // so later lobby changes don't affect it.
            chatUpdateDelay = !Game.s.isInLobby ? 10 : 5;
            StartCoroutine(startLobbyChatUpdater());
            // Hidden until the first poll, when startGetLobbyChat shows and focuses it.
            inputField.gameObject.SetActive(false);

            // When already logged in, the admin check runs now. Otherwise it runs from the
            // OnBecameLogged listener below.
            if (phpLogin.logged)
            {
                StartCoroutine(checkIfAdmin());
            }

            phpLogin.s.OnBecameLogged.AddListener(() =>
            {
                chatPanel.SetActive(true);
                StartCoroutine(checkIfAdmin());
            });
            phpLogin.OnLoggedOut.AddListener(() =>
            {
                lastMsgID = 0;
                foreach (MsgBtn msgBtn in msgBtns)
                    Destroy(msgBtn.gameObject);
                chatPanel.SetActive(false);
            });
        }

        void enableLobbyInputField()
        {
            inputField.gameObject.SetActive(true);
            inputField.Select();
            inputField.ActivateInputField();
        }

        IEnumerator startLobbyChatUpdater()
        {
            while (true)
            {
                // Polls only when logged in and the phpLogin instance exists. Otherwise the splash
                // nickname list is emptied, if that UI exists.
                if (phpLogin.logged && phpLogin.s)
                {
                    startGetLobbyChat();
                    startGetLobbyNicknames();
                }
                else if (SplashUI.s)
                {
                    SplashUI.s.tLobbyNicknames.text = string.Empty;
                }
                // The loop never exits, so polling lasts as long as the coroutine keeps running on
                // this object.
                yield return new WaitForSeconds(chatUpdateDelay);
            }
        }

        IEnumerator checkIfAdmin()
        {
            // isAdmin is never reset in this class, so a login after logout keeps an earlier true
            // result without asking the server.
            if (isAdmin) yield break;
            
            WWWForm form = new WWWForm();
            form.AddField("formLogin", phpLogin.formLogin);
            form.AddField("command", "checkIfAdmin");

            UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpPath + "chat.php", form);
            yield return www.SendWebRequest();

            if (www.hasError())
            {
                print(www.error);
                www.Dispose();
                yield break;
            }

            string text = www.text();
            www.Dispose();
            // The server answers with plain text. "true" sets isAdmin, "chatBanned" sets the ban
            // flag, and any other reply clears both. A request error leaves both unchanged.
            isAdmin = text == "true";
            phpLogin.chatBanned = text == "chatBanned";
        }

        /// <summary>
        /// Posts the clicked message's id, IP, login, nickname and text with the command name. The
        /// local effect depends on the command and, for all except block, happens only after a
        /// successful reply.
        /// </summary>
        public IEnumerator adminCmd(MsgBtn msgBtn, string command)
        {
            string url = phpLogin.phpPath + "chat.php";

            WWWForm form = new WWWForm();
            form.AddField("formLogin",  phpLogin.formLogin);
            form.AddField("command",    command);
            form.AddField("msgID",      msgBtn.id);
            form.AddField("msgIP",      msgBtn.ip);

            form.AddField("msgLogin",   msgBtn.login);
            form.AddField("msgNickname",msgBtn.nickname);
            form.AddField("msgText",    msgBtn.msgText);

            switch (command)
            {
                case "delete":
                    // fromOwner is "1" when the message's login equals the current login, for
                    // example a user deleting their own message.
                    form.AddField("fromOwner", msgBtn.login == phpLogin.formLogin ? "1" : "0");
                    print("DELETE .. fromOwner=" +( msgBtn.login == phpLogin.formLogin));
                    break;
                case "kick":
                case "ban":
                case "block":
                    // Block adds the IP and login to the local lists before the request, so
                    // getLobbyChat skips their later messages even if the request fails. Kick and
                    // ban change nothing locally at this point.
                    if (command == "block")
                    {
                        phpLogin.blockedIPs    .Add(msgBtn.ip);
                        phpLogin.blockedLogins .Add(msgBtn.login);
                    }
                    break;
                // An unrecognized command is logged but still posted. After a successful reply it
                // changes nothing locally.
                default:
                    Debug.LogError("command not recognized: " + command);
                    break;
            }

            UnityWebRequest www = UnityWebRequest.Post(url, form);
            yield return www.SendWebRequest();

            if (www.hasError())
            {
                // On failure every button is left in place.
                print(url + " : " + www.error + " : " + www.downloadHandler.text);
            }
            else
            {
                switch (command)
                {
                    case "delete":
                        // Delete removes only the clicked button.
                        Destroy(msgBtn.gameObject);
                        print("DELETED: " + msgBtn.id + "   msg=" + msgBtn.msgText);
                        break;
                    case "kick":
                    case "ban":
                    case "block":
                        // Removes every shown message from the same IP, not just the one clicked.
                        // Destroyed buttons stay in msgBtns until their OnDestroy removes them.
                        for (int i = 0; i < msgBtns.Count; i++)
                        {
                            if (msgBtns[i].ip == msgBtn.ip)
                            {
                                Destroy(msgBtns[i].gameObject);
                            }
                        }
                        print(command.ToUpper() + "ED: " + msgBtn.id + "   msg=" + msgBtn.msgText);
                        break;
                }
            }
            // The request is disposed on both the success and the error path.
            www.Dispose();
        }



        /// <summary>
        /// Called by the poller, by sendLobbyChat and by addLobbyPlayer. The first call also shows
        /// and focuses the input field.
        /// </summary>
        public void startGetLobbyChat()
        {
            if (!inputField.isActiveAndEnabled)
            {
                enableLobbyInputField();
            }

            if (!isGettingLobbyChat)
            {
                StartCoroutine(getLobbyChat());
            }
        }
        IEnumerator getLobbyChat()
        {
            // When chat is disabled, the coroutine exits before setting the busy flag, so nothing
            // stays locked.
            if (!Game.chatEnabled)
                yield break;

            isGettingLobbyChat = true;

            var form = new WWWForm();
            form.AddField("formLogin", phpLogin.formLogin);
            form.AddField("formNickname", phpLogin.formNickname);
            form.AddField("command", "getLobbyChat");
            form.AddField("lastMsgID", lastMsgID);

            UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpPath + "chat.php", form);
            yield return www.SendWebRequest();

            if (www.hasError())
            {
                print(www.error + ":" + www.downloadHandler.text);
                www.Dispose();
                isGettingLobbyChat = false;
                yield break;
            }

            // Every early exit clears isGettingLobbyChat. Without that, a single failed fetch
            // would block all later polls.
            if (www.text() == "Nothing New")
            {
                www.Dispose();
                isGettingLobbyChat = false;
                yield break;
            }

            string res                  = www.text();
            ChatData[] messageInfo      = null;

            // If parsing fails, the raw reply is printed and lastMsgID is left unchanged, so the
            // next poll asks for the same range again.
            try
            {
                messageInfo = JsonHelper.FromJson<ChatData>(res);
            }
            catch // crashed - bad json data probably
            {
                print(res);
                isGettingLobbyChat = false;
                www.Dispose();
                yield break;
            }

            foreach (var msgInfo in messageInfo)
            {
                // lastMsgID is updated before the block checks, so messages from blocked senders
                // also advance it and are not requested again. After the loop it holds the last
                // element's id. For example, ids 41, 42, 43 leave it at 43.
                lastMsgID = msgInfo.id;

                if (phpLogin.blockedIPs.Contains(msgInfo.ip))
                    continue;
                if (phpLogin.blockedLogins.Contains(msgInfo.login))
                    continue;

                GameObject msgContainer = Instantiate(msgBtnPrefab);
                // Setting parent this way keeps world scale, so localScale is reset to one to
                // match the prefab's own size inside the container.
                msgContainer.transform.parent = msgBtnContainer.transform;
                msgContainer.transform.localScale = Vector3.one;
                // The prefab needs a child named "Msg" with a Text component, or this lookup
                // fails.
                msgContainer.transform.Find("Msg").GetComponent<Text>().text = msgInfo.msg;

                MsgBtn msgBtn = msgContainer.GetComponent<MsgBtn>();
                msgBtns.Add(msgBtn);
                msgBtn.id        = msgInfo.id;
                msgBtn.ip        = msgInfo.ip;
                msgBtn.login     = msgInfo.login;
                msgBtn.nickname  = msgInfo.nickname;
                msgBtn.msgText   = msgInfo.msg;
                msgBtn.ban       = msgInfo.ban;
            }

            isGettingLobbyChat = false;
            www.Dispose();
        }
        /// <summary>
        /// Posts the text that SendChat prepared in myMsg. This request goes to phpChatPath, not
        /// phpPath. isPC is fixed to true, so the version field always reads "PC-" followed by
        /// displayVersion.
        /// </summary>
        IEnumerator sendLobbyChat()
        {
            var form = new WWWForm();
            form.AddField("command", "sendLobbyChat");
            form.AddField("formLogin", phpLogin.formLogin);
            form.AddField("formNickname", phpLogin.formNickname);
            bool isPC = true;
            form.AddField("gameVersion", (isPC ? "PC" : "WebGL")+"-"+ Game.displayVersion);
            form.AddField("myMessagesTxt", myMsg);

            UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpChatPath + "chat.php", form);
            yield return www.SendWebRequest();

            if (www.hasError())
            {
                print(www.error + ":" + www.text());
            }
            www.Dispose();

            // Polls right away, unless a poll is under way, so the sent message shows without
            // waiting for the next cycle.
            startGetLobbyChat();
        }

        public void startAddLobbyPlayer()
        {
            // Unity's overloaded equality makes this true when the component has been destroyed
            // but a stale reference still calls it.
            if (this == null)
            {
                print("WARNING: mgChat does not exist!");
                return;
            }

            if (Game.chatEnabled)
            {
                StartCoroutine(addLobbyPlayer());
            }
        }
        IEnumerator addLobbyPlayer()
        {
            print("addLobbyPlayer: " + phpLogin.formNickname);

            var form = new WWWForm();
            form.AddField("formLogin", phpLogin.formLogin);
            form.AddField("formNickname", phpLogin.formNickname);
            form.AddField("command", "addLobbyPlayer");

            UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpPath + "chat.php", form);
            yield return www.SendWebRequest();

            if (www.hasError())
            {
                print("www.error:" + www.error + " : " + www.text());
                www.Dispose();
                yield break;
            }

            // On success, nicknames and chat refresh at once. On failure, nothing refreshes until
            // the next poll.
            startGetLobbyNicknames();
            startGetLobbyChat();
        }

        public void startGetLobbyNicknames()
        {
            StartCoroutine(getLobbyNicknames());
        }
        /// <summary>
        /// The server returns nicknames separated by "~". Empty segments are skipped, and each name
        /// has spaces turned into underscores and gets its own line. For example, "A B~C~" becomes
        /// "A_B\nC\n".
        /// </summary>
        IEnumerator getLobbyNicknames()
        {
            var form = new WWWForm();
            form.AddField("formLogin",      phpLogin.formLogin);
            form.AddField("formNickname",   phpLogin.formNickname);
            form.AddField("command",        "getLobbyNicknames");

            UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpPath + "chat.php", form);

            yield return www.SendWebRequest();

            if (www.hasError())
            {
                print("www.error:" + www.error);
                www.Dispose();
                yield break;
            }

            string t = www.text();
            www.Dispose();

            lobbyNicknames = t.Split("~"[0]);

            string finalNicknames = string.Empty;
            if (lobbyNicknames.Length > 0)
            {
                foreach (var nickname in lobbyNicknames)
                {
                    if (nickname.Length > 0)
                        finalNicknames += Regex
                            .Replace(nickname, " ", "_") + "\n";
                }
            }
            if (SplashUI.s)
                SplashUI.s.tLobbyNicknames.text = finalNicknames;
        }

        public void startRemoveLobbyPlayer()
        {
            if (!isRemovedFromLobby)
            {
                // The flag is set before the null check, so a destroyed instance doesn't try again
                // either.
                isRemovedFromLobby = true;

                if (this != null)
                    StartCoroutine(removeLobbyPlayer());
            }
        }
        IEnumerator removeLobbyPlayer()
        {
            var form = new WWWForm();
            form.AddField("formLogin",      phpLogin.formLogin);
            form.AddField("command",        "removeLobbyPlayer");

            UnityWebRequest www = UnityWebRequest.Post(phpLogin.phpPath + "chat.php", form);
            yield return www.SendWebRequest();

            if (www.hasError())
            {
                print("www.error:" + www.error);
                www.Dispose();
                yield break;
            }
        }



        /// <summary>
        /// The field is cleared before anything else, and empty input is dropped without a request.
        /// Text passes through Badwords.Clean with "♥" as the second argument.
        /// </summary>
        void SendChat()
        {
            string msg = inputField.text;
            inputField.text = string.Empty;

            if (msg.Length > 0)
            {
                msg = Regex.Replace(msg, "~", "-");
                msg = Badwords.Clean(msg, "♥");

                // The "site_admin" login gets a fixed admin prefix. Anyone else gets level and
                // nickname. For level 5, nickname N and text "hi", the result is "[5] [N] hi".
                myMsg = phpLogin.formLogin == "site_admin" ?
                    "[ADMIN] [Warden] " + msg :
                    "[" + phpLogin.curLevel + "] [" + phpLogin.formNickname + "] " + msg;

                // A coroutine runs synchronously up to its first yield, so the form is built from
                // this myMsg before a later SendChat can overwrite it.
                StartCoroutine(sendLobbyChat());
                msg = string.Empty;
            }
        }




        /// <summary>
        /// verticalNormalizedPosition is 1 at the top. The first branch records the position
        /// whenever the view is below the top. The second snaps it back whenever it reaches 0.999
        /// or more. For example, a view at 0.4 records 0.4, and a jump to 1.0 is restored to 0.4.
        /// Before anything is recorded, the value is 0, the bottom.
        /// </summary>
        public void constrainScrollbar()
        {
            Canvas.ForceUpdateCanvases();
            if (scrollRect.verticalNormalizedPosition >= 0.999f)// set
                scrollRect.verticalNormalizedPosition = lastScrollPos;
            else                                                // get
                lastScrollPos = scrollRect.verticalNormalizedPosition;
            Canvas.ForceUpdateCanvases();
        }
        /// <summary>
        /// The second call runs after the frame's layout and rendering, catching position changes
        /// made after the first call.
        /// </summary>
        IEnumerator delayedConstrainScrollbar()
        {
            constrainScrollbar();
            yield return new WaitForEndOfFrame();
            constrainScrollbar();
        }
        public void startDelayedConstrainScrollbar()
        {
            StartCoroutine(delayedConstrainScrollbar());
        }

        void Update()
        {
            // Started every frame, so the scroll position is checked twice per frame.
            startDelayedConstrainScrollbar();

            // Return focuses the input field when it is unfocused, and sends whenever the field
            // holds text.
            if (Input.GetKeyDown(KeyCode.Return))
            {
                if (!inputField.isFocused)
                {
                    inputField.Select();
                    inputField.ActivateInputField();
                }

                inputHadText = inputField.text.Length > 0;
                if (inputHadText)
                {
                    SendChat();
                }
            }
            // Refreshed every frame after the Return handling, so Game sees the focus state the
            // keypress produced.
            Game.s.isChatFocused = inputField.isFocused;
        }
    }
}
