/*
 * Draws a floating nickname label over a player and keeps that player's infotag in the game canvas
 * current. Nothing starts until assignTeam is called. It creates and colours the label for players
 * whose isClient is false, registers an infotag for the team, and begins a once-per-second refresh
 * of the infotag text. LateUpdate then moves the label every frame to a screen point above the
 * player, scaled down with distance. It blanks the label for hidden bots, for players behind the
 * camera or inactive, and for enemies unless showEnemyTag revealed them recently. OnDestroy
 * removes both the infotag and the label.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace Zalritor
{
    public class Nametag : MonoBehaviour
    {
        [HideInInspector]
        public float cShowName;
        string teamName = string.Empty;
        [HideInInspector]
        public Text nameText;
        GameObject nameTextObj;
        Infotag playerInfoTag;
        Transform tf;
        Transform tfCam;
        RectTransform rectTF;
        
        void Awake()
        {
            // Game.s must already exist when this component wakes, since every later method reads
            // through g.
            g = Game.s;
            
            tf = transform;
            player = GetComponent<Player>();

            if (Camera.main)
                tfCam = Camera.main.transform;
        }
        void OnDestroy()
        {
            if (g.canvasGame)
                g.canvasGame.infotags.removeTag(playerInfoTag);

            // The label is parented to canvasUI rather than to this object, so it has to be
            // destroyed explicitly.
            if (nameText)
                Destroy(nameText.gameObject);
        }
        void slowUpdate()
        {
            if (g.canvasGame)
            {
                // The flag is reset on each tick, and only the capture-the-flag branch can turn it
                // back on.
                playerInfoTag.showFlag = false;

                if (player)
                {
                    // The displayed level is capped by the room's maximum, where -1 means no cap.
                    // For example, with a maximum of 10, level 14 shows as 10.
                    int _curLevel = player.curLevel;
                    if (MainMenu.chosenRoomMaxLevel > -1 && _curLevel > MainMenu.chosenRoomMaxLevel)
                        _curLevel = MainMenu.chosenRoomMaxLevel;

                    if (Game.arenaMode == ArenaMode.CaptureTheFlag)
                    {
                        playerInfoTag.infoString = player.nickname + "\nK: " + player.killsWon + "  F: " + player.flagsWon + "  Lvl: " + _curLevel;
                        playerInfoTag.showFlag = player.drivingCar.flagAttached;
                    }
                    else
                        playerInfoTag.infoString = player.nickname + "\nKills: " + player.killsWon + "  Lvl: " + _curLevel;
                }
            }
        }
        public void assignTeam(string _teamName)
        {
            teamName = _teamName;

            // Players with isClient true get no label. nameText then stays null, and LateUpdate
            // returns immediately for them.
            if (!player.isClient)
            {
                nameTextObj = Instantiate(g.nameTextPrefab);
                nameTextObj.transform.SetParent(g.canvasUI.transform);
                nameText = nameTextObj.GetComponent<Text>();
                nameText.text = player.nickname;

                rectTF = nameTextObj.GetComponent<RectTransform>();

                // Any team name other than "red" gets the blue colour.
                if (teamName == "red")
                    nameText.color = new Color(1f, 0.5f, 0.3f, 0.8f);
                else
                    nameText.color = new Color(0.3f, 0.5f, 1f, 0.8f);
            }

            if (g.canvasGame)
                playerInfoTag = g.canvasGame.infotags.addTag(teamName);

            // The refresh runs immediately and then once every second.
            InvokeRepeating("slowUpdate", 0f, 1f);
        }
        public void showEnemyTag()
        {
            // This starts a five-second reveal, which LateUpdate counts down by frame time.
            cShowName = 5f;
        }
        void LateUpdate()
        {
            if (!nameText)
                return;

            if (!g.client)
                return;

            if (player.isBot && g.hideBotNames)
                return;

            // A teammate's label, or any label when alwaysShowNicknames is set, skips the
            // countdown. An enemy's label shows only while cShowName is above zero.
            if (!g.alwaysShowNicknames && teamName != g.client.teamName)
            {
                if (cShowName > 0f)
                {
                    cShowName -= Time.deltaTime;
                }
                else
                {
                    nameText.text = string.Empty;
                    return;
                }
            }
            
            if (!player.curEntity.isInFront)
            {
                nameText.text = string.Empty;
                return;
            }
            
            nameText.text = player.nickname;

            Vector3 posPlayer = player.tf.position;
            float distPlayer = Vector3.Distance(g.cam.cam.transform.position, posPlayer);
            // The label's height above the player grows with distance: nametagYPos + distance ×
            // nametagDistYcoef.
            Vector3 posPS = g.cam.cam.WorldToScreenPoint(posPlayer + Vector3.up * (g.nametagYPos + distPlayer * g.nametagDistYcoef));

            // A negative z means the point lies behind the camera.
            if (posPS.z >= 0f && player.isActive)
            {
                posPS.z = 1f;
                nameText.text = player.nickname;
                nameText.rectTransform.position = posPS;

                // The scale is 0.8 minus distance × 0.00005, with the subtraction clamped to
                // 0–0.7. At distance 2000 this gives 0.7, and from 14000 onward it stays at 0.1.
                float _distScale = 0.8f - Mathf.Clamp(distPlayer * 0.00005f, 0f, 0.7f);
                rectTF.localScale = new Vector3(_distScale, _distScale, _distScale);
            }
            else
            {
                nameText.text = string.Empty;
            }
        }
        Game g;
        Player player;
    }
}
