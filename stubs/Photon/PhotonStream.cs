// Stand-in for PUN's PhotonStream: the values a view writes in order, and reads back in the same order.
using System.Collections.Generic;

public class PhotonStream
{
    private readonly List<object> _data;
    private int _read;

    public PhotonStream(bool write, object[] incomingData)
    {
        isWriting = write;
        _data = incomingData == null ? new List<object>() : new List<object>(incomingData);
    }

    public bool isWriting { get; }
    public bool isReading => !isWriting;

    public void SendNext(object obj) => _data.Add(obj);
    public object ReceiveNext() => _data[_read++];
    public object[] ToArray() => _data.ToArray();
}
