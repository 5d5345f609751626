using UnityEngine;

/// <summary>
/// AutoUpgradePointExcluder:  This scripts checks the consumable state and excludes itself out of the scene graph if its state is of this inventory scene.
/// 1. Basically complimentary of the Exluder, but for the auto upgrade points
/// 2. Creates a communication point query with the UpgradeInventorySingleton on the consumable enabled state
/// </summary>

public class AutoUpgradePointExcluder : MonoBehaviour 
{
    // Varaibles
    public bool m_DisableInsteadofDelete;           // When true, simply deactivates the game object instead of deleting it
    public bool m_ExcludeIfAutoUpgradeEnabled = true; // When true, we compare to see if we need to enable or disable the game object
    
    private bool m_AutoUpgradeEnabled;

    // ------------------------------------------
    // ------------------------------------------
    public void Start()
    {
        // The setting is passed by ref. The field keeps its default false unless a listener writes
        // to it.
        Messenger<bool>.BroadcastToAllListeners("IsAutoSpendUpgradePoints", ref m_AutoUpgradeEnabled);

        // This is checked only once, at Start. With m_ExcludeIfAutoUpgradeEnabled false, the
        // object is excluded when auto spend is off.
        if (m_ExcludeIfAutoUpgradeEnabled == m_AutoUpgradeEnabled)
        {
            Exclude();
        }
    }

    // ------------------------------------------
    // Deactivate self out of existance!
    // ------------------------------------------
    void Exclude()
    {
        if (m_DisableInsteadofDelete)
        {
            // Deactivating keeps the object so it can be re-enabled later. Destroy removes it for
            // good.
            gameObject.SetActive(false);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
