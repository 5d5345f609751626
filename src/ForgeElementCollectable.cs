/*
 * Handles a forge element pickup. When it is collected on the server, the collector's account
 * gains one unit of OptionID, tagged with the match ID; in offline mode the grant is requested
 * locally instead. When a collected pickup is disabled on a client, CollectedForgeElement is
 * raised only if the pickup belongs to the local account.
 */
using UnityEngine;

public class ForgeElementCollectable : Collectable
{
	public int OptionID = -1;

	protected override bool Collect(GameObject Collector)
	{
		if(base.Collect(Collector))
		{
			//Gate the rest of this code for extreme cases (like PS3) of only being monitored/locally collected
			if(OptionID != -1)
			{
				if(uLink.Network.isServerOrCellServer)
				{
					PlayerNode playerNode = null;
					// The player node is requested from the collector object; a collector that has
					// none receives nothing.
					Messenger<PlayerNode>.Broadcast(Collector, "GetPlayerNode", ref playerNode);
	
					if(playerNode != null)
					{
						long endAccountID = playerNode.Metrics.EndAccountID;
						int optionChange = 1;
						string extra = "Collect-" + MetricsAPI.s_MatchID;
						Messenger<long, int, int, string>.BroadcastToAllListeners("DrameLor:ForgeOption", ref endAccountID, ref OptionID, ref optionChange, ref extra);
					}
				}
				else if(OfflineManager.IsOfflineMode())
				{
					Messenger<int>.BroadcastToAllListeners("DrameLor:RequestCollectForgeElement", ref OptionID);
				}
			}
			return true;
		}
		return false;
	}

	protected override void OnDisableAction()
	{
		base.OnDisableAction();
		if(m_IsCollected)
		{
			if(!uLink.Network.isServerOrCellServer)
			{
				long endAccountID = -1;
				Messenger<long>.BroadcastToAllListeners("DrameLor:GetLocalAccountID", ref endAccountID);
				if(m_ForAccountID == endAccountID)
				{
					Messenger<int>.BroadcastToAllListeners("CollectedForgeElement", ref OptionID);
				}
			}
		}
	}
}
