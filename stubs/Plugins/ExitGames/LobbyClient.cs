// Stand-in for the Photon LoadBalancing LobbyClient namespace: the lobby names it in a using directive and
// calls nothing from it.
namespace ExitGames.Client.Photon.LoadBalancing.LobbyClient
{
	public static class LobbyClient
	{
	}
}
