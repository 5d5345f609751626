/*
 * Turns off every collider under this object at LOW render quality. It follows quality-change
 * messages, turning the colliders back on at any other level.
 */
using UnityEngine;

public class RemoveAllColliders : MonoBehaviour 
{
    /// <summary>
    /// -1 until Start runs, so the first message always applies.
    /// </summary>
    int m_PreviousQualityLevel = -1;

    // Use this for initialization
    void Start() 
    {
        int renderQualityLevel = GlobalSettings.GetRenderQualityLevel();
        if (renderQualityLevel == (int)RenderQualitySystem.RenderQuality.LOW) 
        {
            // Passing true also reaches colliders on inactive children.
            Collider[] pColliders = GetComponentsInChildren<Collider>(true);
            foreach (Collider pCollider in pColliders)
            {
                pCollider.enabled = false;
            }
        }
        m_PreviousQualityLevel = renderQualityLevel;
    }

    void OnQualitySettingsChanged(ref int RenderQualityLevel)
    {
        // Repeated messages for the same level are ignored.
        if (m_PreviousQualityLevel == RenderQualityLevel)
            return;

        if (RenderQualityLevel == (int)RenderQualitySystem.RenderQuality.LOW)
        {
            Collider[] pColliders = GetComponentsInChildren<Collider>(true);
            foreach (Collider pCollider in pColliders)
            {
                pCollider.enabled = false;
            }
        }
        else
        {
            // Leaving LOW re-enables every collider under the object, whatever its state was
            // before.
            Collider[] pColliders = GetComponentsInChildren<Collider>(true);
            foreach (Collider pCollider in pColliders)
            {
                pCollider.enabled = true;
            }
        }

        m_PreviousQualityLevel = RenderQualityLevel;
    }

    public void OnEnable()
    {
        Messenger<int>.AddListener(gameObject, MsgKeys.SetRenderQualityLevel, OnQualitySettingsChanged);
    }

    public void OnDisable()
    {
        Messenger<int>.RemoveListener(gameObject, MsgKeys.SetRenderQualityLevel, OnQualitySettingsChanged);
    }
}
