using UnityEngine;
using System.Collections;

/// <summary>
/// Manages respawning the trail, which for some reason is not built into the TrailRenderer.
/// </summary>
[RequireComponent(typeof(TrailRenderer))]
public class TrailManager : MonoBehaviour
{
	protected TrailRenderer _trail;
	protected bool _originallyEnabled = true;
	
	protected bool _updateInProgress = false;

	/// <summary>
	/// Initialize internal data.
	/// </summary>
	private void Awake()
	{
		_trail = gameObject.GetComponent<TrailRenderer>();
		// Remembers the inspector state so OnDisable can restore it, for example when deactivating
		// the object stops a respawn coroutine while the trail is off.
		_originallyEnabled = _trail.enabled;
		
		// set this flag so that if the owner object gets destroyed, the trail persists a second and passes the parent's position data to the trail
		_trail.autodestruct = false;
	}

	/// <summary>
	/// Reset data on Disabled. If this respawner is re-enabled, we want the object to respawn as per code, unless we've explicitly chosen to enable it from the Editor.
	/// </summary>
	private void OnDisable()
	{
		if (_trail.enabled != _originallyEnabled)
		{
			_trail.enabled = _originallyEnabled;
		}
	}

	/// <summary>
	/// Kills the trail so that it does not move with us. This allows us to respawn at the same position
	/// without the trail logo being shown in the world.
	/// </summary>
	public void KillExistingTrails()
	{
		// Checks this component's own enabled flag; when it is disabled, the call does nothing.
		if (enabled)
		{
			StartCoroutine(ProcessTrailRespawn());
		}
	}

	/// <summary>
	/// Coroutine to control the disabling / reneabling of the trail.
	/// </summary>
	private IEnumerator ProcessTrailRespawn()
	{
		_trail.enabled = false;
		// Waits the trail's full lifetime so old segments expire, then one more frame before
		// re-enabling. A time of 1.5 keeps the trail off for 1.5 s plus a frame. Each call starts
		// its own coroutine.
		yield return new WaitForSeconds(_trail.time);
		yield return null;
		_trail.enabled = true;
	}
}
