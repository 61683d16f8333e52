// Stand-in for PUN's PhotonView: a networked object's view id and owner, and its RPCs, run on this client as the only one in the room.
using System.Linq;
using System.Reflection;

public class PhotonView : Photon.MonoBehaviour
{
    public int viewID;
    public int ownerId;
    // The data its creator passed to PhotonNetwork.Instantiate.
    public object[] instantiationData;

    public int OwnerActorNr => ownerId;

    // A view of the scene (an id under 1000, made by no player) belongs to the room, so to its master client.
    public bool isSceneView => viewID / PhotonNetwork.MAX_VIEW_IDS == 0;
    public bool isMine => isSceneView ? PhotonNetwork.isMasterClient : ownerId == PhotonNetwork.player.ID;

    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        var info = new PhotonMessageInfo(PhotonNetwork.player, PhotonNetwork.time);
        // A call through the server comes back with the server's next dispatch; the others run at once.
        if (target == PhotonTargets.AllViaServer)
            PhotonNetwork.Dispatch(() => ExecuteRpc(methodName, parameters, info));
        else
            ExecuteRpc(methodName, parameters, info);
    }

    // The [PunRPC] methods of that name on the object's scripts; a last PhotonMessageInfo parameter gets the call's info.
    private void ExecuteRpc(string methodName, object[] parameters, PhotonMessageInfo info)
    {
        if (this == null) return;
        foreach (var script in GetComponents<UnityEngine.MonoBehaviour>())
        {
            var method = script.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(m => m.Name == methodName && m.GetCustomAttribute<PunRPC>() != null);
            if (method == null) continue;
            var args = method.GetParameters().LastOrDefault()?.ParameterType == typeof(PhotonMessageInfo)
                ? parameters.Append(info).ToArray() : parameters;
            method.Invoke(script, args);
        }
    }
}
