/// <summary>
/// Instantiates one copy of each assigned FX prefab when the component starts, and the getters
/// return those copies. A getter returns null when its prefab was not assigned, or when it is
/// called before Start has run.
/// </summary>
public class MobileControlFX : UnityEngine.MonoBehaviour
{
    public UnityEngine.GameObject m_ClickToMoveFX;
    public UnityEngine.GameObject m_TargetObjectFX;
    private UnityEngine.GameObject m_ClickToMoveObject;
    private UnityEngine.GameObject m_TargetObject;

    // Use this for initialization
    public void Start()
    {
        if (m_ClickToMoveFX != null)
        { m_ClickToMoveObject = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(m_ClickToMoveFX); }
        if (m_TargetObjectFX != null)
        { m_TargetObject = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(m_TargetObjectFX); }
    }

    public UnityEngine.GameObject GetClickToMoveObject()
    {
        return m_ClickToMoveObject;
    }
    public UnityEngine.GameObject GetTargetedObject()
    {
        return m_TargetObject;
    }
}
