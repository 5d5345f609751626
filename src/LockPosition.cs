using UnityEngine;

public class LockPosition : MonoBehaviour
{
    //
    // Public Variables
    //
    public bool m_RelativeCoordinates   = false;
    public bool m_LockX = false;
    public bool m_LockY   = false;
    public bool m_LockZ = false;

    public float m_PositionX = 0.0f;
    public float m_PositionY   = 0.0f;
    public float m_PositionZ     = 0.0f;

    // Private Variables
    bool        m_IsRotated     = false;

    //--------------------------------------------------------------------------
    // Unity Messages
    //--------------------------------------------------------------------------
    void Start()
    {
        // A component that locks no axis has nothing to do, so it removes itself.
        if (!(m_LockX | m_LockY | m_LockZ))
        {
            // Eh, doesn't make sense, but let's just destroy it for now
            Destroy(this);
        }
        else
        {
            // Wait a moment for the UI to spawn before we check the camera rotation
            Invoke("CheckCameraRotation", 0.1f);
        }
    }

    public void OnEnable()
    {
        Messenger.AddListener(this.gameObject, MsgKeys.RotateCameraForTeam, CheckCameraRotation);
    }

    public void OnDisable()
    {
        Messenger.RemoveListener(this.gameObject, MsgKeys.RotateCameraForTeam, CheckCameraRotation);
    }

    //--------------------------------------------------------------------------
    // Methods
    //--------------------------------------------------------------------------

    void CheckCameraRotation()
    {
        // Get the camera rotation
        bool _isCameraRotated = false;
        // Listeners write the answer into the ref value. If none answers, it stays false and the
        // camera counts as not rotated.
        Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsCameraRotated, ref _isCameraRotated);

        // Eh, if nothing changed, don't do anything
        if (_isCameraRotated == m_IsRotated) { return; }

        // Flip the position and scale
        m_PositionX *= -1;
        // Each state change negates the signs once: a locked X of 2 becomes -2 when the camera
        // rotates and returns to 2 when it stops. Z is never flipped.
        m_PositionY *= -1;
        transform.localScale = new Vector3(transform.localScale.x * -1, transform.localScale.y * -1, transform.localScale.z);

        // Update the variable
        m_IsRotated = _isCameraRotated;
    }

    /// <summary>
    /// LateUpdate runs after every Update, so this position wins over moves made earlier in the
    /// frame.
    /// </summary>
    void LateUpdate()
    {
        // Get the current position
        Vector3 _pos = transform.position;

        if (m_LockX)
        {
            // Relative mode adds only the parent's world position, not its rotation or scale. It
            // needs a parent.
            _pos.x = m_PositionX + (m_RelativeCoordinates ? transform.parent.position.x : 0.0f);
        }

        if (m_LockY)
        {
            _pos.y = m_PositionY + (m_RelativeCoordinates ? transform.parent.position.y : 0.0f);
        }

        if (m_LockZ)
        {
            _pos.z = m_PositionZ + (m_RelativeCoordinates ? transform.parent.position.z : 0.0f);
        }
        
        // Axes that are not locked keep their current world value.
        transform.position = _pos;
    }
}
