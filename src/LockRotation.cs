/*
 * Zeroes chosen rotation axes of an object, either every frame in LateUpdate or, when
 * m_UseUICamera is set, only when a "UICameraPreCull" message arrives for this game object. Both
 * paths end in UpdateRotation, which works on the transform cached in Awake. The flag is read in
 * OnEnable and OnDisable to add or remove the listener, and in each LateUpdate to decide whether
 * that frame does the work.
 */
using UnityEngine;

/// <summary>
/// Used for avoiding any rotation on a certain axis, specifically UI elements, y'know, so they don't look wonky with the perspective
/// </summary>
public class LockRotation : MonoBehaviour
{
    //
    // Public Variables
    //
    public bool     m_LockX         = false;
    public bool     m_LockY         = false;
    public bool     m_LockZ         = false;
    public bool     m_UseUICamera   = false;

    // Private Variables
    protected Transform     m_Transform;

    //--------------------------------------------------------------------------
    // Unity Messages
    //--------------------------------------------------------------------------
    void Awake()
    {
        // Cache the transform
        m_Transform = transform;
    }

    void Start()
    {
        // Eh, might as well destroy one that doesn't do anything
        if (!(m_LockX | m_LockY | m_LockZ))
        {
            // This check runs once, in Start, so axis flags set afterwards do not decide whether
            // the component is kept.
            Destroy(this);
        }
    }

    void OnEnable()
    {
        if (m_UseUICamera)
        {
            Messenger.AddListener(this.gameObject, "UICameraPreCull", OnUICameraPreCull);
        }
    }


    void OnDisable()
    {
        if (m_UseUICamera)
        {
            Messenger.RemoveListener(this.gameObject, "UICameraPreCull", OnUICameraPreCull);
        }
    }

    //--------------------------------------------------------------------------
    // Methods
    //--------------------------------------------------------------------------
    void LateUpdate()
    {
        // Skipped when the message drives the update, so only one path writes the rotation.
        if (!m_UseUICamera)
        {
            UpdateRotation();
        }
    }

    //--------------------------------------------------------------------------
    // Messages
    //--------------------------------------------------------------------------
    void OnUICameraPreCull()
    {
        UpdateRotation();
    }

    //--------------------------------------------------------------------------
    // Private Methods
    //--------------------------------------------------------------------------
    void UpdateRotation()
    {
        // With every axis locked, all Euler angles would be zero, so the identity rotation is set
        // directly.
        if (m_LockX && m_LockY && m_LockZ)
        {
            m_Transform.rotation = Quaternion.identity;
        }
        else
        {
            // Angles are read in world space, each in 0 to 360; for example, (30, 45, 10) with
            // only Y locked becomes (30, 0, 10).
            Vector3 _rotation = m_Transform.eulerAngles;
            if (m_LockX)
            {
                _rotation.x = 0.0f;
            }
            if (m_LockY)
            {
                _rotation.y = 0.0f;
            }
            if (m_LockZ)
            {
                _rotation.z = 0.0f;
            }

            // Written back as a world rotation, so locked axes stay zero regardless of any parent
            // rotation.
            m_Transform.rotation = Quaternion.Euler(_rotation);
        }
    }
}
