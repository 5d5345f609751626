/*
 * Shows the icon for one ops slot. For the local player it takes the entry at m_OpIndex from each
 * selection message, looks up that perk, and loads its image. It skips the lookup when the
 * selection has not changed.
 */
using UnityEngine;


public class OpsIconDisplay : MonoBehaviour 
{
    public int m_OpIndex;
    public WebUIImage m_WebImage;

    /// <summary>
    /// Holds -1 when nothing is selected or the slot lies beyond the array; in that case nothing is
    /// loaded and the last image stays.
    /// </summary>
    protected int lastSelection = -1;

	void OnEnable() 
    {
        Messenger<int[], bool>.AddListener(gameObject, MsgKeys.SetOpsSelection, OnSetOpsSelection);
	}

    void OnDisable()
    {
        Messenger<int[], bool>.RemoveListener(gameObject, MsgKeys.SetOpsSelection, OnSetOpsSelection);
    }

    void OnSetOpsSelection(ref int[] ops, ref bool isLocalPlayer)
    {
        if ( ! isLocalPlayer)
            return;

        if (ops.Length > m_OpIndex)
        {
            int opsIndex = ops[m_OpIndex];
            // An unchanged selection returns early, so the same image is not requested again.
            if (opsIndex == lastSelection)
            {
                return;
            }

            lastSelection = opsIndex;
        }
        else
        {
            lastSelection = -1;
        }

        if (lastSelection != -1)
        {
            PerkListUI.SPerkInfo perk = null;
            Messenger<int, PerkListUI.SPerkInfo>.BroadcastToAllListeners("GetPerkInfoFromIndex", ref lastSelection, ref perk);
            if (null != perk && null != m_WebImage)
            {
                m_WebImage.LoadImage(perk.option.ImageUrl);
            }
        }
    }

    /// <summary>
    /// Points both thumbnail panels at this slot before opening the OpSelect menu.
    /// </summary>
    void SetOpsSelection()
    {
        PanelOpsThumbnail.SetCurrentSlot(m_OpIndex);
        PanelOpsThumbnailBackflip.SetCurrentSlot(m_OpIndex);

        MainMenuManager.Menu spellsMenu = MainMenuManager.Menu.OpSelect;
        Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref spellsMenu);

        Messenger.BroadcastToAllListeners("OpenedSpells");
    }
}
