/*
 * Moves the object between two preset local poses, one for a normal camera and one for a rotated
 * camera. It applies the correct pose when enabled and checks again on every RotateCameraForTeam
 * message by asking listeners for GetIsCameraRotated. Rotations are Euler angles.
 */
using UnityEngine;

public class DecalFlipper : MonoBehaviour
{
    public Vector3 m_NormalPosition = default(Vector3);

    public Vector3 m_NormalRotation = default(Vector3);

    public Vector3 m_FlippedPosition = default(Vector3);

    public Vector3 m_FlippedRotation = default(Vector3);

    public void OnEnable()
    {
        CheckCameraRotation();
        Messenger.AddListener(base.gameObject, MsgKeys.RotateCameraForTeam, CheckCameraRotation);
    }

    public void OnDisable()
    {
        Messenger.RemoveListener(base.gameObject, MsgKeys.RotateCameraForTeam, CheckCameraRotation);
    }

    private void CheckCameraRotation()
    {
        // Stays false if no listener answers, so the normal pose is the default.
        bool out_bool = false;
        Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsCameraRotated, ref out_bool);
        if (out_bool)
        {
            SetFlipped();
        }
        else
        {
            SetNormal();
        }
    }

    private void SetNormal()
    {
        base.transform.localPosition = m_NormalPosition;
        base.transform.localEulerAngles = m_NormalRotation;
    }

    private void SetFlipped()
    {
        base.transform.localPosition = m_FlippedPosition;
        base.transform.localEulerAngles = m_FlippedRotation;
    }
}
