/*
 * Plays a one-time intro when the local player loads. It can enter a menu state and plays a
 * team-specific camera clip at the player's position. It can also pause AI spawning, lock controls
 * and play a pre-intro effect. A coroutine then checks every frame until the camera reports its
 * animation is done. After that it undoes the pause and lock, plays a post-intro effect on the
 * ship and ends the menu state.
 */
using UnityEngine;
using System.Collections;

public class MatchIntro : MonoBehaviour 
{
	public AnimationClip[] m_CameraClipByTeam;
	public BasicEffect m_PreIntroEffect;
	public BasicEffect m_PostIntroEffect;
	public MenuState m_MenuStateDuringIntro; 
	public bool m_PauseAISpawningDuringClip = true;
	public bool m_LockInputDuringClip = true;
	/// <summary>
	/// Only the first LocalPlayerLoaded message runs the intro; later ones return at once.
	/// </summary>
	protected bool m_PlayedMatchIntro;

	void OnEnable()
	{
		Messenger<GameObject>.AddListener(gameObject, "LocalPlayerLoaded", OnLocalPlayerLoaded);
	}
	
	void OnDisable()
	{
		Messenger<GameObject>.RemoveListener(gameObject, "LocalPlayerLoaded", OnLocalPlayerLoaded);
	}

	void OnLocalPlayerLoaded(ref GameObject localPlayer)
	{
		if (m_PlayedMatchIntro)
		{
			return;
		}
		m_PlayedMatchIntro = true;

		if (m_MenuStateDuringIntro != MenuState.None)	
		{
			Messenger<MenuState>.BroadcastToAllListeners("BeginMenuState", ref m_MenuStateDuringIntro );
		}

		// Get the right camera clip
		if (m_CameraClipByTeam.Length > 0)
		{
			PlayerNode node = null;
			Messenger<PlayerNode>.Broadcast(localPlayer, "GetPlayerNode", ref node, true);
			if (null != node)
			{
				int teamNumber = 0;
				// Index 1 is chosen only when a second clip exists.
				if (m_CameraClipByTeam.Length > 1)
				{
					float z = Mathf.Abs(localPlayer.transform.rotation.eulerAngles.z);
					// Team is read from the ship's Z rotation: 180 picks clip 1, while 0 or 350
					// keep clip 0.
					if (z > 90f && z < 270f)
					{
						teamNumber = 1;
					}
				}

				float x = localPlayer.transform.position.x;
				float y = localPlayer.transform.position.y;
				float targetRadius = 0f;
				float timeAtPosition = 0f;
				// Sends the player's x and y with zero radius and time as a point of interest,
				// before the relative camera clip starts.
				Messenger<float, float, float, float>.BroadcastToAllListeners("POIPositionNotification", ref x, ref y, ref targetRadius, ref timeAtPosition);
				CameraAnimParams anim = new CameraAnimParams();
				anim.animClip = m_CameraClipByTeam[teamNumber];
				anim.relative = true;
				anim.infinite = false;
				anim.postAnimDampening = 1f;
				Messenger<CameraAnimParams>.BroadcastToAllListeners("PlayCameraAnim", ref anim);
			}
		}

		// Hold off everything else until the camera animation is done
		if (m_PauseAISpawningDuringClip)
		{
			bool AISpawnersEnabled = false;
			string AISpawnTag = string.Empty;
			Messenger<bool, string>.BroadcastToAllListeners("SetAISpawningEnabled", ref AISpawnersEnabled, ref AISpawnTag);
		}
		if (m_LockInputDuringClip)
		{
			bool locked = true;
			Messenger<bool>.BroadcastToAllListeners("SetPlayerControlsLocked", ref locked);
		}

		// Play effect before intro statement
		if (null != m_PreIntroEffect)
		{
			BasicEffect.PlayEffect(localPlayer, m_PreIntroEffect);
		}
		
		// Wait for completion of that camera clip
		StopCoroutine("CheckCameraAnimation");
		// Stopping by name first ensures only one checking coroutine runs.
		StartCoroutine("CheckCameraAnimation");
	}
	
	private IEnumerator CheckCameraAnimation()
	{
		// Waits one frame before the first check, so PlayCameraAnim listeners have a frame to
		// start.
		yield return null;

		while (true)
		{
			bool animInProgress = false;
			// If no listener answers, animInProgress stays false and the loop ends at once.
			Messenger<bool>.BroadcastToAllListeners("IsCameraAnimInProgress", ref animInProgress);
			if (!animInProgress)
			{
				break;
			}
			yield return null;
		}

		// Set AI Spawnin to continue
		if (m_PauseAISpawningDuringClip)
		{
			// Re-enables spawning with the same empty tag used to pause it.
			bool AISpawnersEnabled = true;
			string AISpawnTag = string.Empty;
			Messenger<bool, string>.BroadcastToAllListeners("SetAISpawningEnabled", ref AISpawnersEnabled, ref AISpawnTag);
		}
		if (m_LockInputDuringClip)
		{
			bool locked = false;
			Messenger<bool>.BroadcastToAllListeners("SetPlayerControlsLocked", ref locked);
		}
		
		// Play effect after intro statement
		if (null != m_PostIntroEffect)
		{
			GameObject playerShip = null;
			Messenger<GameObject>.BroadcastToAllListeners("GetPlayerShip", ref playerShip);
			// Falls back to this object when no ship is returned.
			BasicEffect.PlayEffect(playerShip != null ? playerShip : gameObject, m_PostIntroEffect);
		}

		if (m_MenuStateDuringIntro != MenuState.None)
		{
			// Ends the same menu state that was begun.
			Messenger<MenuState>.BroadcastToAllListeners("EndMenuState", ref m_MenuStateDuringIntro);
		}
	}
}
