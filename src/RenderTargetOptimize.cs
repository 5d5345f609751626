using UnityEngine;
using System.Collections;
using System.Collections.Generic;

// this class handles rendering optimization.
// A camera rendering to a render texture is only enabled while at least one mesh
// showing that render texture is visible.

// this script is supposed to be attached to an object with a MeshRenderer or Camera.
// - on a mesh: the render texture is taken from the mesh material's main texture.
// - on a camera: the render texture is the camera's target texture.
public class RenderTargetOptimize : MonoBehaviour
{
	// Each render texture can have any number of meshes or cameras using it.
	// We keep states per RenderTexture and visible states per mesh that uses that render texture.
	protected static Dictionary<RenderTexture, RenderEntry> entries = new Dictionary<RenderTexture, RenderEntry>();

	protected class RenderState
	{
		public bool Visible = false;
	}

	protected class RenderEntry
	{
		public Dictionary<RenderTargetOptimize, RenderState> state = new Dictionary<RenderTargetOptimize, RenderState>();
	}

	protected MeshRenderer _Renderer = null;
	protected RenderTexture _RenderTexture = null;
	protected Camera _Camera = null;
	/// <summary>
	/// Created once and reused, so the same state object goes back into the shared entry after each
	/// disable and enable.
	/// </summary>
	protected RenderState _RenderState = null;	// if null, need to add to entries
	protected RenderEntry _RenderEntry = null; // common if required for Camera, mesh

	void Awake()
	{
		_Renderer = GetComponent<Renderer>() as MeshRenderer;
		_Camera = GetComponent<Camera>();

		// get the render texture from the mesh material or from the camera target.
		if(null != _Renderer &&
		   null != _Renderer.material)
		{
			_RenderTexture = _Renderer.material.mainTexture as RenderTexture;
		}
		// With both a mesh and a camera present, the camera's target texture wins, but OnEnable
		// still takes the mesh branch.
		if(null != _Camera)
		{
			_RenderTexture = _Camera.targetTexture;
		}
	}

	void OnEnable()
	{
		// Without a render texture nothing is registered and no coroutine starts, on either mesh
		// or camera.
		if(null == _RenderTexture)
		{
			return;
		}


		// enabled on mesh
		if(null != _Renderer)
		{
			// all render texture/mesh/camera instances share the same rendering state.
			RenderEntry renderEntry = null;
			if(!entries.TryGetValue(_RenderTexture, out renderEntry))
			{
				renderEntry = new RenderEntry();
				entries.Add(_RenderTexture, renderEntry);
			}

			// keep our state for this instance (as a value in the state dictionary).
			// this will be checked while we are enabled.
			if(!renderEntry.state.ContainsKey(this))
			{
				if(null == _RenderState)
				{
					_RenderState = new RenderState();
				}
				renderEntry.state.Add(this, _RenderState);
			}

			StartCoroutine("CheckRenderState");
		}
		// enabled on camera
		else if(null != _Camera) // either _Renderer or _Camera must be non-Null
		{
			// Entries are never removed from the static dictionary, so the entry held here stays
			// the one later meshes register into.
			if(!entries.TryGetValue(_RenderTexture, out _RenderEntry))
			{
				_RenderEntry = new RenderEntry();
				entries.Add(_RenderTexture, _RenderEntry);
			}
			StartCoroutine("CheckCameraState");
		}
	}

	void OnDisable()
	{
		if(null == _RenderTexture)
		{
			return;
		}

		RenderEntry renderEntry = null; // always from a dictionary, do NOT hold references
		if(entries.TryGetValue(_RenderTexture, out renderEntry))
		{
			if(renderEntry.state.TryGetValue(this, out _RenderState))
			{
				// Removing this mesh drops its visibility vote, so a disabled mesh cannot keep the
				// camera on.
				renderEntry.state.Remove(this);
			}
		}
	}

	// mesh when enabled: keep the visible state of the mesh up to date.
	IEnumerator CheckRenderState()
	{
		while(true)
		{
			_RenderState.Visible = _Renderer.isVisible;

			yield return null;
		}
	}

	// camera when enabled: check for total culling from all visible meshes rendering to the camera's target texture.
	// since this camera will handle updating this target texture even if multiple meshes use it
	IEnumerator CheckCameraState()
	{
		while(true)
		{
			// at least one mesh that uses this target render texture must be visible before we enable this camera.
			bool ShouldBeEnabled = false;
			// With no registered meshes the loop finds nothing visible and the camera is switched
			// off.
			foreach(RenderState value in _RenderEntry.state.Values)
			{
				if(value.Visible)
				{
					ShouldBeEnabled = true;
					break;
				}
			}

			// The camera's enabled state is only set when it differs from the wanted state.
			if( _Camera.enabled != ShouldBeEnabled )
			{
				CameraCrashPreventer.SetCameraEnabled(_Camera, ShouldBeEnabled);
			}

			yield return null;
		}
	}
}
