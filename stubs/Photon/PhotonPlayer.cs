// Stand-in for PUN's PhotonPlayer: a player of the room, with its actor number and custom properties.
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    public PhotonPlayer(int id) => ID = id;

    public int ID { get; }
    public bool IsLocal => ID == PhotonNetwork.player.ID;
    public string NickName { get; set; }
    public Hashtable CustomProperties { get; } = new Hashtable();
}
