// Stand-in for the MiniJSON namespace: the game names it in a using directive and calls nothing from it.
namespace MiniJSON
{
	public static class Json
	{
	}
}
