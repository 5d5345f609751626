/*
 * Holds idle and active frame-rate settings, with no behaviour defined here.
 */
using UnityEngine;

public class TargetFPS : MonoBehaviour
{
	public int _idleFramerate = 5;
	public int _activeFramerate = 25;
}
