// Stand-in for the Cymetec.MessageBoxServices namespace: the game names it in using directives and calls
// nothing from it (its MessageBox classes are its own).
namespace Cymetec.MessageBoxServices
{
	public static class MessageBoxServices
	{
	}
}
