/*
 * Plays one breath sound at a time from BreathSounds in answer to PlayBreathSound messages, giving
 * player sounds priority. While a player sound plays, every request is dropped; a player request
 * can cut off a non-player sound; any other request starts only when nothing is playing. Update
 * clears the playing flags once the current emitter stops.
 */
using UnityEngine;

public class BreathListener : MonoBehaviour
{

	public AudioEmitter[] BreathSounds;

	private int CurrentSoundPlaying = 0;

	private bool SoundPlaying = false;

	private bool SoundPlayingIsPlayer = false;

	private void Update()
	{
		if(SoundPlaying && !BreathSounds[CurrentSoundPlaying].GetIsPlaying())
		{
			SoundPlaying = false;
			SoundPlayingIsPlayer = false;
		}

	}
	
	public void OnEnable()
	{
		Messenger<int, bool>.AddListener(gameObject, MsgKeys.PlayBreathSound, OnPlayBreath );
	}
	
	public void OnDisable()
	{
		Messenger<int, bool>.RemoveListener(gameObject, MsgKeys.PlayBreathSound, OnPlayBreath );
	}

	private void OnPlayBreath( ref int SoundID, ref bool IsPlayer )
	{
		if(SoundPlaying && SoundPlayingIsPlayer)
		{
			return;
		}
		if(IsPlayer && SoundPlaying)
		{
			if(BreathSounds.Length > (SoundID+1))
			{
				// The sound already playing is stopped before the player's sound takes its place.
				BreathSounds[CurrentSoundPlaying].Stop();
				CurrentSoundPlaying = SoundID;
				SoundPlayingIsPlayer = IsPlayer;
				SoundPlaying = true;
				BreathSounds[SoundID].Play();
			}
		}
		else if(!SoundPlaying && !(BreathSounds.Length < (SoundID+1)))
		{
			CurrentSoundPlaying = SoundID;
			SoundPlayingIsPlayer = IsPlayer;
			SoundPlaying = true;
			BreathSounds[SoundID].Play();
		}
	}
}
