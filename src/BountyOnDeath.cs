/*
 * Broadcasts a bounty reward when the object it sits on is destroyed, with the amount taken from
 * bountyLevels at the player's current level. The level index is refreshed at Start and on every
 * GainLevel or LevelAltered message. On destruction the killer, player node and assists are
 * requested on this object, packed into BountyParams with the radius and receiving team, and sent
 * to all listeners. Connected clients skip the reward and leave it to the server.
 */
using System.Collections.Generic;
using UnityEngine;
using Network = uLink.Network;
using NetworkStatus = uLink.NetworkStatus;

[RequireComponent( typeof( Spawnable ) )]
public class BountyOnDeath : uLink.MonoBehaviour
{
	/// <summary>
	/// Payload of the RewardTeamBounty message, describing one destroyed object and who destroyed
	/// it.
	/// </summary>
	public class BountyParams
	{
		public GameObject			DestroyedObject;
		public int					BountyAmount;
		public float				 BountyRadius;
		public int					 ReceivingTeam;
		public GameObject			 DestroyingPlayer;
		public PlayerNode			DestroyingPlayerNode;
		public List<AggroList.DamagerInfo> DestroyingAssists;
	}

	/// <summary>
	/// Passed through unchanged as BountyRadius; the default is -1.
	/// </summary>
	public float		radiusLimit = -1;

	public int[]		bountyLevels;

	/// <summary>
	/// Index into bountyLevels; stays 0 until a level above 0 is reported.
	/// </summary>
	private int		 currentBountyLevel;


	public void OnEnable()
	{
		Messenger.AddListener( this.gameObject, "GainLevel", OnGainLevel );
		Messenger<int>.AddListener( this.gameObject, "LevelAltered", OnLevelAltered );

		Messenger<GameObject, GameObject, int>.AddListener( this.gameObject, "OnSpawnableDestroyed", OnSpawnableDestroyed );
	}


	public void OnDisable()
	{
		Messenger.RemoveListener( this.gameObject, "GainLevel", OnGainLevel );
		Messenger<int>.RemoveListener( this.gameObject, "LevelAltered", OnLevelAltered );

		Messenger<GameObject, GameObject, int>.RemoveListener( this.gameObject, "OnSpawnableDestroyed", OnSpawnableDestroyed );
	}


	public void Start()
	{
		UpdateBountyFromLevel();
	}


	private void OnSpawnableDestroyed( ref GameObject Spawnable, ref GameObject SpawnerOrigin, ref int DestroyingTeam )
	{
		if ( null == Spawnable || ( Network.isClient && Network.status == NetworkStatus.Connected ) )
		{
			// can't really give bounty in mp else the spawnable would be destroyed on client side. wait for server to call it.
			return;
		}

		// Only a destroyed object that is this very object pays out.
		if ( null != Spawnable && Spawnable.GetInstanceID() == gameObject.GetInstanceID() )
		{
			GameObject outKiller = null;
			PlayerNode outPlayer = null;
			List<AggroList.DamagerInfo> outAssist = null;
			// Listeners on this object fill the killer, player node and assist list through the
			// refs; any left null are passed on as null.
			Messenger<GameObject, PlayerNode, List<AggroList.DamagerInfo>>.Broadcast( gameObject, "GetKiller", ref outKiller, ref outPlayer, ref outAssist, true );

			RewardTeamBounty( Spawnable, DestroyingTeam, outKiller, outPlayer, outAssist );
		}
	}


	private void OnGainLevel()
	{
		UpdateBountyFromLevel();
	}

	private void OnLevelAltered( ref int Level )
	{
		UpdateBountyFromLevel();
	}

	private void RewardTeamBounty( GameObject DestroyedSpawnableGameObject, int DestroyingTeam, GameObject DestroyingGameObject, PlayerNode DestroyingPlayerNode, List<AggroList.DamagerInfo> DestroyingAssists ) 
	{
		// No bounty if the index is past the end of bountyLevels or that level's amount is zero or
		// below.
		if( bountyLevels.Length > currentBountyLevel && bountyLevels[currentBountyLevel] > 0 ) 
		{
			BountyParams bountyInfo = new BountyParams();
			bountyInfo.DestroyedObject = DestroyedSpawnableGameObject;
			bountyInfo.BountyAmount = bountyLevels[currentBountyLevel];
			bountyInfo.BountyRadius = radiusLimit;
			bountyInfo.ReceivingTeam = DestroyingTeam;
			bountyInfo.DestroyingPlayer = DestroyingGameObject;
			bountyInfo.DestroyingPlayerNode = DestroyingPlayerNode;
			bountyInfo.DestroyingAssists = DestroyingAssists;
			Messenger<BountyParams>.BroadcastToAllListeners( MsgKeys.RewardTeamBounty, ref bountyInfo );
		}
	}

	private void UpdateBountyFromLevel()
	{
		int level = -1;
		Messenger<int>.Broadcast( gameObject, MsgKeys.GetPlayerLevel, ref level, true );

		// Level stays -1 when nobody answers, and any value of 0 or below keeps the previous
		// index. Level 3 maps to index 2, level 1 to index 0.
		if( level > 0 ) 
		{
			currentBountyLevel = level - 1;
		}
	}
}
