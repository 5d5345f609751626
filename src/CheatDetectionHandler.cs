/*
 * Keeps one instance alive across scene loads that starts the obscured-type and speed-hack
 * detectors. Either detection calls Process, which loops forever and freezes the game.
 */
using UnityEngine;
using CodeStage.AntiCheat.Detectors;

public class CheatDetectionHandler : MonoBehaviour
{
	static CheatDetectionHandler sm_This;

	void Awake()
	{
		// The first instance survives scene loads, and any later copy destroys its own game
		// object.
		if( null == sm_This )
		{
			sm_This = this;
			DontDestroyOnLoad( this );
		}
		else
		{
			DestroyObject( gameObject );
		}
	}

	void Start()
	{
		ObscuredCheatingDetector.StartDetection( OnObscuredTypeCheatingDetected );
		SpeedHackDetector.StartDetection( OnSpeedHackDetected );
	}

	void OnObscuredTypeCheatingDetected()
	{
		Process();
	}

	void OnSpeedHackDetected()
	{
		Process();
	}

	void Process()
	{
		while( true );
	}
}
