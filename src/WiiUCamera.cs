/*
 * When m_IsWiiUOnly is set and the platform is not Wii U, Awake destroys the camera's whole game
 * object.
 */
using UnityEngine;

[RequireComponent (typeof(Camera))]
public class WiiUCamera : MonoBehaviour {

	public bool m_IsWiiUOnly = false;

	public enum DisplayScreen { TV, GamePad1, TV_and_GamePad };

	public DisplayScreen m_WhichScreen = DisplayScreen.GamePad1;

	void Awake() {
        if (m_IsWiiUOnly && PlatformExtraInfo.GetPlatform() != PlatformExtraInfo.Platform.WIIU)
        {
            DestroyImmediate(this.gameObject);
        }
    }
}
