/*
 * Runs one chat message entry. Clicking the entry shows or hides its options panel and admin panel
 * together, and moving the pointer off it closes both. Start decides which moderation buttons
 * (block, delete, kick, ban) appear. It bases this on whether the message's login matches the
 * logged-in user and whether SuperChat reports admin rights. Each visible button starts a
 * SuperChat.s.adminCmd coroutine with this component and a command word. Assigning msgText writes
 * into the input field and unlocks it for one second.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

namespace Zalritor
{
    public class MsgBtn : MonoBehaviour, IPointerExitHandler
    {
        public GameObject optionsPanel;
        public GameObject adminPanel;
        public Button delBtn;
        public Button kickBtn;
        public Button banBtn;
        public Button blockBtn;
        [NonSerialized]
        public int id;
        [NonSerialized]
        public string ip;
        [NonSerialized]
        public string login;
        [NonSerialized]
        public string nickname;
        [NonSerialized]
        public int ban;
        string _msgTxt;
        bool inAdminMode;
        bool inOptionsMode;
        public string msgText
        {
            get
            {
                return _msgTxt;
            }
            set
            {
                _msgTxt = value;
                inputField.text = value;
                inputField.enabled = true;
                // The field stays enabled for one second, and then disableInputField turns it off.
                // Each assignment schedules its own delayed call.
                Invoke("disableInputField", 1f);
            }
        }
        void Awake()
        {
            btn = GetComponent<Button>();
            // Awake runs before Start, so this listener is registered before handleBtnClicked and
            // fires first on every click.
            btn.onClick.AddListener(() =>
            {
                inputField.enabled = true;
            });
        }
        void Start()
        {
            // login must already be assigned when Start runs, because ownership is computed only
            // once here.
            bool isMine = login == phpLogin.formLogin;
            
            btn.onClick.AddListener(handleBtnClicked);
            // Block is offered only on other users' messages.
            if (!isMine)
                blockBtn.onClick.AddListener(() =>
                {
                    StartCoroutine(SuperChat.s.adminCmd(this, "block"));
                });
            else
                blockBtn.gameObject.SetActive(false);

            // Delete is offered to admins and to the message's author.
            if (SuperChat.s.isAdmin || isMine)
                delBtn.onClick.AddListener(() =>
                {
                    StartCoroutine(SuperChat.s.adminCmd(this, "delete"));
                });
            else
                delBtn.gameObject.SetActive(false);

            // Kick and ban appear only for an admin viewing someone else's message. An admin
            // looking at their own message gets neither.
            if (!SuperChat.s.isAdmin || isMine)
            {
                kickBtn.gameObject.SetActive(false);
                banBtn.gameObject.SetActive(false);
            }
            else
            {
                kickBtn.onClick.AddListener(() =>
                {
                    StartCoroutine(SuperChat.s.adminCmd(this, "kick"));
                });
                banBtn.onClick.AddListener(() =>
                {
                    StartCoroutine(SuperChat.s.adminCmd(this, "ban"));
                });
            }
        }
        void disableInputField()
        {
            inputField.enabled = false;
        }
        void handleBtnClicked()
        {
            // Both flags start false and are only ever changed together here or cleared together
            // on exit, so the two panels open and close in step.
            setAdminMode(!inAdminMode);
            setOptionsMode(!inOptionsMode);
        }
        void setOptionsMode(bool isActive)
        {
            inOptionsMode = isActive;
            optionsPanel.SetActive(isActive);
        }
        void setAdminMode(bool isActive)
        {
            inAdminMode = isActive;
            adminPanel.SetActive(isActive);
        }
        public void OnPointerExit(PointerEventData eventData)
        {
            if (inAdminMode)
                setAdminMode(false);
            if (inOptionsMode)
                setOptionsMode(false);
            // This disables the field at once, even if the one-second delayed disable is still
            // pending.
            inputField.enabled = false;
        }
        void OnDestroy()
        {
            // This stops SuperChat's list from keeping references to destroyed entries.
            SuperChat.s.msgBtns.Remove(this);
        }
        Button btn;
        public InputField inputField;
    }
}
