/*
 * Listens for "UpdateSellItem" while enabled and, when the broadcast id equals this GameObject's
 * name, shows the matching option's thumbnail and the sell reward.
 */
using UnityEngine;

public class PanelSellItem : MonoBehaviour
{
    public WebUIImage m_Thumbnail;
    public SpriteText m_SellReward;

    void OnEnable()
    {
        Messenger<string, int, int>.AddListener(gameObject, "UpdateSellItem", OnUpdateSellItem);
    }

    void OnDisable()
    {
        Messenger<string, int, int>.RemoveListener(gameObject, "UpdateSellItem", OnUpdateSellItem);

    }
    /// <summary>
    /// Update the Sell Item
    /// </summary>
    /// <param name="id">ID</param>
    /// <param name="optionID">optionID of item</param>
    /// <param name="igc">amount of igc reward</param>
    void OnUpdateSellItem(ref string id, ref int optionID, ref int igc)
    {
        // Every enabled instance receives each broadcast, so the name check picks the intended
        // panel. An igc of 250 displays as "+250", and an unknown option ID leaves the thumbnail
        // unchanged.
        if (name != id)
        {
            return;
        }
        QuavaVoAPIModels.Option option;
        if (EndGamesAPIUtilities.GetOption(optionID, out option) && null != m_Thumbnail)
            m_Thumbnail.LoadImage(option.ThumbnailUrl);

        if (null != m_SellReward)
        {
            m_SellReward.Text = "+" + igc.ToString();
        }
    }

}
