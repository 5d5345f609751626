/// <summary>
/// What a player has spawned: the ship instance and its network view. Both are cleared when the
/// ship is destroyed.
/// </summary>
public class SpawnerNode
{
	public Spawnable m_ShipInstance;
	public uLink.NetworkView m_NView;
}
