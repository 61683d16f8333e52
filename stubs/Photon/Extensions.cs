// Stand-in for PUN's Extensions: the GameObject shortcuts the scripts call.
using UnityEngine;

public static class Extensions
{
    public static PhotonView GetPhotonView(this GameObject go) => go.GetComponent<PhotonView>();

    public static bool GetActive(this GameObject target) => target.activeInHierarchy;
}
