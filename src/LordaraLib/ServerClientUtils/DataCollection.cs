namespace LordaraLib.ServerClientUtils
{
    // The data the server returns with its answer, as MessagePack bytes.
    public class DataCollection
    {
        public byte[] Data;
    }
}
