// Stand-in for the uLobby namespace (uLink's lobby add-on): the game names it in one using directive and
// calls nothing from it.
namespace uLobby
{
	public static class Lobby
	{
	}
}
