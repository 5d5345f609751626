using UnityEngine;

/// <summary>
/// Hides or deactivates the object in Start() when image effects or its shader
/// are not supported.
/// </summary>
public class ShaderErrorHandler : MonoBehaviour
{
	public bool m_HideIfInvalid;

	public bool m_DeactivateIfInvalid;

	/// <summary>
	/// Called before any Update methods on object creation. Checks if the shader is supported
	/// or if this object can't support Image Effects.
	/// </summary>
	private void Start()
	{
		// The check runs once, in Start. The two flags are independent, and with neither set a
		// failed check changes nothing.
		if (!SystemInfo.supportsImageEffects)
		{
			ShaderInvalid();
		}
		else if (null != GetComponent<Renderer>() && null != GetComponent<Renderer>().material && !GetComponent<Renderer>().material.shader.isSupported)
		{
			ShaderInvalid();
		}
	}

	/// <summary>
	/// Disables the image (Hide) and possibly deactivates the related GameObject.
	/// </summary>
	private void ShaderInvalid()
	{
		if (m_HideIfInvalid && null != GetComponent<Renderer>())
		{
			GetComponent<Renderer>().enabled = false;
		}
		if (m_DeactivateIfInvalid)
		{
			gameObject.SetActive(false);
		}
	}
}
