/*
 * Each GUI pass draws a centered 400x100 box with an animated "Connecting" label and Photon's
 * detailed connection state. The component disables itself once the client is in a room, and that
 * stops the box from drawing.
 */
using UnityEngine;

public class ShowStatusWhenConnecting : MonoBehaviour
{
    public GUISkin Skin;


    void OnGUI()
    {
        if (Skin != null)
        {
            GUI.skin = Skin;
        }

        float padding = 400;
        float modalHeight = 100;

        Rect modalPos = new Rect((Screen.width - padding) / 2, (Screen.height - modalHeight) / 2, padding, modalHeight);

        GUILayout.BeginArea(modalPos, GUI.skin.box);
        GUILayout.Label("Connecting" + this.GetConnectingDots(), GUI.skin.customStyles[0]);
        GUILayout.Label("Status: " + PhotonNetwork.connectionStateDetailed);
        GUILayout.EndArea();

        if (PhotonNetwork.inRoom)
        {
            this.enabled = false;
        }
    }

    string GetConnectingDots()
    {
        string str = string.Empty;

        // The dot count cycles from 0 to 3 three times a second. At 1.0 s, 3 % 4 = 3 gives " . .
        // .". At 1.5 s, 4.5 % 4 = 0.5 floors to 0 dots.
        int dotCount = Mathf.FloorToInt(Time.timeSinceLevelLoad * 3 % 4);
        for (int i = 0; i < dotCount; i++)
        {
            str += " .";
        }
        return str;
    }
}
