/*
 * Each GUI pass draws a centered 400×100 box with an animated "Connecting" heading and Photon's
 * detailed state, and the component disables itself once in a room.
 */
using UnityEngine;

public class ShowStatusWhenConnecting : MonoBehaviour
{
    public GUISkin Skin;

    
    void OnGUI()
    {
        if (this.Skin != null)
        {
            GUI.skin = this.Skin;
        }

        float width = 400;
        float height = 100;
        Rect rect = new Rect((Screen.width - width)/2, (Screen.height - height)/2, width, height);

        GUILayout.BeginArea(rect, GUI.skin.box);
        // The active skin needs at least one custom style, because the first one styles the
        // heading.
        GUILayout.Label("Connecting" + GetConnectingDots(), GUI.skin.customStyles[0]);
        GUILayout.Label("Status: " + PhotonNetwork.connectionStateDetailed);
        GUILayout.EndArea();

        if (PhotonNetwork.inRoom)
        {
            // Disabling the component stops further OnGUI calls, which removes the box.
            this.enabled = false;
        }
    }

    private string GetConnectingDots()
    {
        string dots = string.Empty;
        // The dot count cycles 0–3 at three steps a second: at 1.0 s it is 3 dots, and at 1.5 s it
        // is 0.
        for (int i = Mathf.FloorToInt(Time.timeSinceLevelLoad * 3) % 4; i > 0; i--)
        {
            dots += " .";
        }
        return dots;
    }
}
