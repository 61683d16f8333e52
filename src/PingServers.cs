using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using LordaraLib.ClientConfig;

// Pings the config's game servers once, as the game starts, so the lobby shows each one's response time and picks the fastest;
// the server picked is the one the battles connect to.
public class PingServers
{
    // The time, in milliseconds, of a server that has not answered.
    private const int Timeout = 999;

    private static PingServers _instance;
    private readonly Dictionary<PhotonServerDescription, Task<int>> _responseTimes;

    public PingServers(List<PhotonServerDescription> servers)
    {
        _instance = this;
        _responseTimes = servers.ToDictionary(server => server, Measure);
        // Until the lobby picks one, the battles connect to the first server.
        PhotonServerDescription = servers.FirstOrDefault();
    }

    public static PhotonServerDescription PhotonServerDescription { get; set; }
    public static int CurrentPing => _instance.GetServerResponseTime(PhotonServerDescription);

    public bool IsResultsReady => _responseTimes.Values.All(time => time.IsCompleted);
    public PhotonServerDescription GetFastestServer => _responseTimes.Keys.OrderBy(GetServerResponseTime).First();

    public int GetServerResponseTime(PhotonServerDescription server)
    {
        var time = _responseTimes[server];
        return time.IsCompletedSuccessfully ? time.Result : Timeout;
    }

    private static async Task<int> Measure(PhotonServerDescription server)
    {
        try
        {
            var reply = await new Ping().SendPingAsync(server.Uri, Timeout);
            return reply.Status == IPStatus.Success ? (int)reply.RoundtripTime : Timeout;
        }
        catch (PingException)
        {
            return Timeout;
        }
    }
}
