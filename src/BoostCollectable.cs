/*
 * Asks for the current adventure stage's chest when it starts. If the reply says the chest has not
 * been opened, it passes the reward option IDs on as GotBoostsFromChest.
 */
using UnityEngine;

public class BoostCollectable : MonoBehaviour
{
	void Start()
	{
		// OnEnable runs before Start, so the response listener is in place before this request
		// goes out.
		Messenger<int,int,int,int>.BroadcastToAllListeners( "DrameLor:RequestStageChest", ref GlobalSettings.sAdventureAct, ref GlobalSettings.sAdventureStage, ref GlobalSettings.sAdventureDifficulty, ref GlobalSettings.sAdventureChallenge );
	}

	protected void OnEnable()
	{
		Messenger<QuavaVoAPIModels.StageChestResponse>.AddListener( gameObject, "StageChestResponse", OnStageChestResponse );
	}
	protected void OnDisable()
	{
		Messenger<QuavaVoAPIModels.StageChestResponse>.RemoveListener( gameObject, "StageChestResponse", OnStageChestResponse );
	}

	protected void OnStageChestResponse( ref QuavaVoAPIModels.StageChestResponse response )
	{
		if( !response.AlreadyOpened )
		{
			int[] reward = response.RewardOptionIDs;
			Messenger<int[]>.BroadcastToAllListeners( "GotBoostsFromChest", ref reward );
		}
	}

}
