/*
 * Shows a die face by snapping a transform to a preset local rotation and playing the object's
 * animation, if it has one.
 */
using UnityEngine;

public class DailyGameDie : MonoBehaviour
{
    public Vector3[] m_DieRotations = new Vector3[6];

    public Transform m_ObjToRotate;

    protected Animation m_AnimationComp;

    public void Awake()
    {
        m_AnimationComp = GetComponent<Animation>();
    }

    public void ThrowDie(int faceVal)
    {
        // Faces 1 to 6 use entries 0 to 5 of m_DieRotations; any other value is ignored.
        if (faceVal >= 1 && faceVal <= 6)
        {
            m_ObjToRotate.localRotation = Quaternion.Euler(m_DieRotations[faceVal - 1]);
            if (null != m_AnimationComp)
            {
                m_AnimationComp.Play();
            }
        }
    }
}
