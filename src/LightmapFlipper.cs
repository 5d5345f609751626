/*
 * Switches this renderer between two lightmap indices depending on whether the camera is rotated
 * for the team. It checks 0.1 s after Start and again on each rotate message.
 */
using UnityEngine;

public class LightmapFlipper : MonoBehaviour
{
    public int m_NormalLightmapIndex;
    public int m_FlippedLightmapIndex;

    public void Start()
    {
        Invoke("CheckCameraRotation", 0.1f);
    }

    public void OnEnable()
    {
        Messenger.AddListener(gameObject, MsgKeys.RotateCameraForTeam, CheckCameraRotation);
    }

    public void OnDisable()
    {
        Messenger.RemoveListener(gameObject, MsgKeys.RotateCameraForTeam, CheckCameraRotation);
    }

    private void CheckCameraRotation()
    {
        // Objects without a renderer are left alone.
        if (null == GetComponent<Renderer>())
            return;

        bool isCameraRotated = false;
        // The flag stays false if no listener answers, so the normal index is used.
        Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsCameraRotated, ref isCameraRotated);
        if (isCameraRotated)
            GetComponent<Renderer>().lightmapIndex = m_FlippedLightmapIndex;
        else
            GetComponent<Renderer>().lightmapIndex = m_NormalLightmapIndex;
    }
}
