// Stand-in for Photon's ExitGames.Client.Photon.Hashtable (Photon networking): a plain Hashtable.
namespace ExitGames.Client.Photon
{
    public class Hashtable : System.Collections.Hashtable
    {
    }
}
