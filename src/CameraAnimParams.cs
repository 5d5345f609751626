/*
 * Serializable bundle of an animation clip and three playback settings, editable in the inspector.
 */
using UnityEngine;

[System.Serializable]
public class CameraAnimParams
{
	public AnimationClip animClip;
	public bool relative;
	public bool infinite;
	public float postAnimDampening;
	
};
