// Stand-in for PUN's PhotonMessageInfo, PhotonTargets, PunRPC and IPunObservable: who sent a message and when.
using System;

public struct PhotonMessageInfo
{
    public PhotonMessageInfo(PhotonPlayer sender, double timestamp)
    {
        this.sender = sender;
        this.timestamp = timestamp;
    }

    public PhotonPlayer sender { get; }
    public double timestamp { get; }
}

public enum PhotonTargets { All, AllViaServer }

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

public interface IPunObservable
{
    void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
}
