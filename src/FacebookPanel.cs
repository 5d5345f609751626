using UnityEngine;

/// <summary>
/// The "post to Facebook" check box; its state numbers are FacebookEnabled (0 is checked).
/// </summary>
public class FacebookPanel : MonoBehaviour
{
	public enum FacebookEnabled
	{
		True = 0,
		False = 1
	}
}
