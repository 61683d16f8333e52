/*
 * Draws a debug label beside the mouse for the object InputToEvent reports as pointed at, showing
 * its view ID, a scene flag and its owner or "mine".
 */
using UnityEngine;

public class PointedAtGameObjectInfo : MonoBehaviour
{
    void OnGUI()
    {
        if (InputToEvent.goPointedAt != null)
        {
            PhotonView photonView = InputToEvent.goPointedAt.GetPhotonView();
            if (photonView != null)
            {
                Vector3 ms = Input.mousePosition;
                // Input's y axis starts at the bottom while GUI's starts at the top, so y is
                // flipped and the label is raised 15 px.
                GUI.Label(new Rect(ms.x + 5, Screen.height - Input.mousePosition.y - 15, 300, 30), string.Format("ViewID {0} {1}{2}", photonView.viewID, (photonView.isSceneView? "scene " : ""), (!photonView.isMine? "owner: " + photonView.ownerId: "mine")));
            }
        }
    }
}
