/*
 * Routes point-of-interest activation between server and clients through Messenger messages and
 * uLink RPCs. While enabled, the component listens for four messages. Each handler checks whether
 * it runs on a server or a client: the server side only sends POI view IDs by RPC, to one player
 * or to all others, and only the client side switches the active POI. One instance is kept in a
 * static field, set in Awake and cleared in OnDestroy, and the static setup methods attach a
 * NetworkView with an allocated view ID to it. Team cycling asks listeners for the active POI and
 * the team's POI list, then activates the next eligible entry.
 */
using System.Collections;
using UnityEngine;

public class POIManager : uLink.MonoBehaviour
{
    private const string s_GameObjectName = "POIManager";
	private static GameObject s_POIManagerGameObject = null;

	// Flag to track if we're enabled, and to make sure we properly track delegate subscription
	bool m_Enabled = false;
	
	private void Awake()
	{
		// Each Awake overwrites the static, so the most recently awoken instance is the one the
		// static methods use.
		s_POIManagerGameObject = this.gameObject;
	}	
		
	public void OnEnable()
	{
		// The flag pairs every AddListener with exactly one RemoveListener, so repeated enable or
		// disable calls never subscribe a handler twice or remove one that was never added.
		if (!m_Enabled)
		{
			m_Enabled = true;
			
			Messenger<GameObject, bool>.AddListener(gameObject, "POIManagerActivatePOI", OnPOIManagerActivatePOI);
			Messenger<uLink.NetworkPlayerWrapper, GameObject, bool>.AddListener(gameObject, "POIManagerActivatePOIOnClient", OnPOIManagerActivatePOIOnClient);
			Messenger<GameObject, GameObject, bool>.AddListener(gameObject, "POIManagerConditionalActivatePOI", OnPOIManagerConditionalActivatePOI);
			Messenger<int, bool>.AddListener(gameObject, MsgKeys.MoveNextTeamPOI, OnMoveNextTeamPOI);
		}
	}
	
	public void OnDisable()
	{
		if (m_Enabled)
		{
			m_Enabled = false;
			
			Messenger<GameObject, bool>.RemoveListener(gameObject, "POIManagerActivatePOI", OnPOIManagerActivatePOI);
			Messenger<uLink.NetworkPlayerWrapper, GameObject, bool>.RemoveListener(gameObject, "POIManagerActivatePOIOnClient", OnPOIManagerActivatePOIOnClient);
			Messenger<GameObject, GameObject, bool>.RemoveListener(gameObject, "POIManagerConditionalActivatePOI", OnPOIManagerConditionalActivatePOI);
			Messenger<int, bool>.RemoveListener(gameObject, MsgKeys.MoveNextTeamPOI, OnMoveNextTeamPOI);
		}
	}

	private void OnDestroy()
	{
		// The static is cleared only if it still points at this object, so destroying an older
		// instance leaves a newer one registered.
		if (s_POIManagerGameObject == gameObject)
		{
			s_POIManagerGameObject = null;
		}
	}

    // Non-Networked POIManager Setup
    public static void SetUpPOIManagerGameObject()
    {
    }

    // Networked POIManager Setup
    // This version sets up a POIManager gameobject on a client or server, and assigns it the 
    // Network View ID that was passed in.
    public static void SetUpNetworkedPOIManagerGameObject(uLink.NetworkViewID AllocatedNetworkViewID)
    {
        if (null == s_POIManagerGameObject)
        {
            SetUpPOIManagerGameObject();
        }

        NetworkPOIManagerGameObject(AllocatedNetworkViewID);
    }

    public static GameObject GetPOIManagerGameObject()
    {
		// The setup call runs only when no manager object is recorded and this peer is neither a
		// server nor a connected client.
		if (null == s_POIManagerGameObject && 
			((!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected) &&
			 !uLink.Network.isServerOrCellServer))
		{
            SetUpPOIManagerGameObject();
		}
        return s_POIManagerGameObject;
    }

    void OnMoveNextTeamPOI(ref int OwnerTeam, ref bool IncludeSecondaryPOIs)
    {
        bool bIncludeSecondaryPOIs = IncludeSecondaryPOIs;

        // Team values -1 and -2 leave the active POI unchanged.
        if (OwnerTeam == -2 || OwnerTeam == -1)
        {
            return;
        }

        // Gather information about the existing game objects
        GameObject currActivePOIGameObject = null;
        // The listener fills currActivePOIGameObject by ref; it stays null if nothing answers.
        Messenger<GameObject>.BroadcastToAllListeners("GetActivePOI", ref currActivePOIGameObject);
        ArrayList TeamPOIArray = new ArrayList();
        Messenger<int, ArrayList>.BroadcastToAllListeners("GetTeamPOI", ref OwnerTeam, ref TeamPOIArray);
        if (TeamPOIArray.Count > 0)
        {
            // See if there are primary POIs available
            // If all POIs are secondary, we need to include secondary POIs or we will not be able to find the next POI
            bool HasPrimaryTeamPOIs = false;
            foreach (POI poi in TeamPOIArray)
            {
                if (!poi.m_IsSecondaryTeamPOI)
                {
                    HasPrimaryTeamPOIs = true;
                    break;
                }
            }
            // If every team POI is secondary, secondaries are allowed, so the loop below always
            // has at least one eligible entry and terminates.
            if (!HasPrimaryTeamPOIs) { bIncludeSecondaryPOIs = true; }

            // Find currActivePOIGameObject's index in the array
            int currFromIndex = (null != currActivePOIGameObject) ? 0 : -1;
            if (null != currActivePOIGameObject)
            {
                foreach (POI poi in TeamPOIArray)
                {
                    if (poi.gameObject == currActivePOIGameObject)
                    {
                        break;
                    }
                    currFromIndex++;
                }
            }

            // Loop through array search for next non-NULL game object
            int nextIndex = (currFromIndex + 1) % TeamPOIArray.Count;
            // Stops on wrapping back to the current index, so the current POI is never reselected.
            // With a single POI that is already active nothing changes.
            while (nextIndex != currFromIndex)
            {
                // Have primary POIs?  If no, force all POIs
                POI nextPOI = TeamPOIArray[nextIndex] as POI;
                // Example: POIs [A primary, B secondary, C primary] with A active and secondaries
                // excluded: the search starts at 1, skips B and activates C.
                if (!bIncludeSecondaryPOIs && nextPOI.m_IsSecondaryTeamPOI)
                {
                    nextIndex = (nextIndex + 1) % TeamPOIArray.Count;   // always bearing right
                    continue;
                }

                // We found our POI - break out of the loop
				ActivatePOI(nextPOI.gameObject, false);
                break;
            }
        }
    }

    void OnPOIManagerConditionalActivatePOI(ref GameObject FromPOIGameObject, ref GameObject ToPOIGameObject, ref bool UseSmoothing)
    {
        ConditionalActivatePOI(FromPOIGameObject, ToPOIGameObject, UseSmoothing);
    }

    void OnPOIManagerActivatePOI(ref GameObject POIGameObject, ref bool UseSmoothing)
    {
        // Activation is client-side only; on a server this message does nothing.
        if (!uLink.Network.isServerOrCellServer)
        {
            ActivatePOI(POIGameObject, UseSmoothing);
        }
    }

    void OnPOIManagerActivatePOIOnClient(ref uLink.NetworkPlayerWrapper ClientNetworkPlayer, ref GameObject POIGameObject, ref bool UseSmoothing)
    {
        // Only a server forwards the activation to a client by RPC.
        if (uLink.Network.isServerOrCellServer)
        {
            ActivatePOIOnClient(ClientNetworkPlayer, POIGameObject, UseSmoothing);
        }
    }

    // Private methods

	private static void NetworkPOIManagerGameObject(uLink.NetworkViewID AllocatedNetworkViewID)
    {
        // An existing NetworkView is reused rather than adding a second one. Assigning the
        // allocated ID lets RPCs sent through this view reach the matching view on peers that were
        // given the same ID.
        uLink.NetworkView networkView = s_POIManagerGameObject.GetComponent<uLink.NetworkView>();
        if (null == networkView)
        {
            networkView = s_POIManagerGameObject.AddComponent(typeof(uLink.NetworkView)) as uLink.NetworkView;
        }
        networkView.viewID = AllocatedNetworkViewID;
    }

    private void ActivatePOI(GameObject POIGameObject, bool UseSmoothing)
    {
        // Servers never change the active POI locally; a null target also leaves the current POI
        // active.
        if (!uLink.Network.isServerOrCellServer)
        {
            if (null != POIGameObject)
            {
                // Turn off previous active POI
                Messenger.BroadcastToAllListeners("DeactivatePOI");
                
                // Turn on new POI
                Messenger<bool>.Broadcast(POIGameObject, "ActivatePOI", ref UseSmoothing);
            }
        }
    }

    private void ActivatePOIOnClient(uLink.NetworkPlayerWrapper ClientNetworkPlayer, GameObject POIGameObject, bool UseSmoothing)
    {
        if (uLink.Network.isServerOrCellServer)
        {
            // Differentiates between self (ClientNetworkPlayer = null) and remote clients (ClientNetworkPlayer = clientinstance)
            NetworkManager.RPC(networkView, "RPCActivatePOI", ClientNetworkPlayer.np, POIGameObject.GetComponent<uLink.NetworkView>().viewID, UseSmoothing);
        }
    }

    // Local caller
    private void ConditionalActivatePOI(GameObject FromPOIGameObject, GameObject ToPOIGameObject, bool UseSmoothing)
    {
        // The server sends view IDs rather than objects; a missing object or view is sent as
        // NetworkViewID.unassigned, and each receiving client applies the conditions itself.
        if (uLink.Network.isServerOrCellServer)
        {
            uLink.NetworkView FromPOINetworkView = (null != FromPOIGameObject) ? FromPOIGameObject.GetComponent<uLink.NetworkView>() : null;
            uLink.NetworkView ToPOINetworkView = (null != ToPOIGameObject) ? ToPOIGameObject.GetComponent<uLink.NetworkView>() : null;
			uLink.NetworkViewID FromPOINetworkViewID = (null != FromPOINetworkView) ? FromPOINetworkView.viewID : uLink.NetworkViewID.unassigned;
			uLink.NetworkViewID ToPOINetworkViewID = (null != ToPOINetworkView) ? ToPOINetworkView.viewID : uLink.NetworkViewID.unassigned;
            NetworkManager.RPC(networkView, "RPCConditionalActivatePOI", uLink.RPCMode.Others, FromPOINetworkViewID, ToPOINetworkViewID, UseSmoothing);
        }
        else
        {
            uLink.NetworkView FromPOINetworkView = null;
            if (null != FromPOIGameObject)
            {
                FromPOINetworkView = FromPOIGameObject.GetComponent<uLink.NetworkView>();
            }
            uLink.NetworkView ToPOINetworkView = null;
            if (null != ToPOIGameObject)
            {
                ToPOINetworkView = ToPOIGameObject.GetComponent<uLink.NetworkView>();
            }
            // On a client the GameObjects are resolved to their NetworkViews and passed to the
            // overload that performs the checks.
            ConditionalActivatePOI(FromPOINetworkView, ToPOINetworkView, UseSmoothing);
        }
    }

    // RPC Called
    private void ConditionalActivatePOI(uLink.NetworkView FromPOINetworkView, uLink.NetworkView ToPOINetworkView, bool UseSmoothing)
    {
        if(uLink.Network.isServerOrCellServer)
		{
			return;
		}
		
		bool CanActivateToPOI = false;

        // A missing source, including a destroyed Unity object that compares equal to null, puts
        // no condition on the target.
        if (null == FromPOINetworkView || null == FromPOINetworkView.gameObject)
        {
            CanActivateToPOI = true;
        }
		else
		{
			bool IsPOIActive = false;
			// With a source given, the target is activated only if the source reports by ref that
			// it is currently active.
			Messenger<bool>.Broadcast(FromPOINetworkView.gameObject, "GetIsPOIActive", ref IsPOIActive);
			if (IsPOIActive)
			{
				CanActivateToPOI = true;
			}
		}

		// The target must also exist and report itself visible; otherwise nothing changes.
		if (CanActivateToPOI && null != ToPOINetworkView)
		{
			bool IsPOIVisible = false;
			Messenger<bool>.Broadcast(ToPOINetworkView.gameObject, "GetIsPOIVisible", ref IsPOIVisible);
			if (IsPOIVisible)
			{
				ActivatePOI(ToPOINetworkView.gameObject, UseSmoothing);
			}
		}
    }

	[RPC]
    void RPCActivatePOI(uLink.NetworkViewID POIGameObjectNetworkViewID, bool UseSmoothing)
    {
        // This runs only on a connected client. An ID that resolves to no view is ignored.
        if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            uLink.NetworkView POINetworkView = uLink.NetworkView.Find(POIGameObjectNetworkViewID);
            if (null != POINetworkView)
            {
                ActivatePOI(POINetworkView.gameObject, UseSmoothing);
            }
        }
    }

	[RPC]
    void RPCConditionalActivatePOI(uLink.NetworkViewID FromPOIGameObjectNetworkViewID, uLink.NetworkViewID ToPOIGameObjectNetworkViewID, bool UseSmoothing)
    {
        if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            // IDs that resolve to no view leave null here; the overload treats a null source as
            // unconditional and a null target as nothing to activate.
            uLink.NetworkView FromPOINetworkView = uLink.NetworkView.Find(FromPOIGameObjectNetworkViewID);
            uLink.NetworkView ToPOINetworkView = uLink.NetworkView.Find(ToPOIGameObjectNetworkViewID);

            ConditionalActivatePOI(FromPOINetworkView, ToPOINetworkView, UseSmoothing);
        }
    }
}
