// Stand-in for the uLobby namespace: the code only names it in a `using` line, so it holds one empty type.
namespace uLobby
{
	public static class Lobby { }
}
