// Stand-in for PUN's PhotonMessageInfo, PhotonTargets, PunRPC and IPunObservable: who sent a message, when, and through which view.
using System;

public struct PhotonMessageInfo
{
    public PhotonMessageInfo(PhotonPlayer sender, double timestamp, PhotonView view)
    {
        this.sender = sender;
        this.timestamp = timestamp;
        photonView = view;
    }

    public PhotonPlayer sender { get; }
    public double timestamp { get; }
    public PhotonView photonView { get; }
}

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
