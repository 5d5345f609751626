/// <summary>
/// Translates lobby messages for one client (a lobby ClientInfo holds one, null when the lobby
/// sends text as it is).
/// </summary>
public class RPCLocalizationProvider
{
}
