/*
 * Shows one tier row of the combine screen: the owned count, whether the count allows combining,
 * the ship thumbnail, and an optional sell-back button with its price. SetOption runs on each
 * refresh and stores the option, parent and tier that the sell confirmation later sends. Selling
 * opens a confirmation box that is given the name ConfirmSellBackSingleItem.
 */
using QuavaVo.Localization;
using static QuavaVoAPIModels;
using Cymetec.MessageBoxServices;
using UnityEngine;
 
public class PanelCombineDragonsItem : MonoBehaviour
{
	public bool m_AllowUpgradeButton = true;
	public UIButton m_CombineButton;
	public SpriteText m_CombineText;
	public PanelShipThumbnail m_ShipThumbnail;
	public SpriteText m_TierCountText;
	public UIButton m_SellButton;
	private int m_TierShowing = -1;
	private int m_OptionID = -1;
	private int m_ParentOptionID = -1;
	private int m_SellPrice;
 
	public void Start()
	{
	}
 
	public void SetOption(int optionID, int parentOptionID, int tier, int count)
	{
		if (m_TierCountText != null)
		{
			m_TierCountText.Text = count.ToString();
			if (m_CombineButton != null)
			{
				// Combining needs three copies; below that the button is disabled and tinted red.
				if (count < 3)
				{
					m_CombineButton.controlIsEnabled = false;
					m_CombineButton.SetTransitionColor(new Color(1f, 0.3451f, 0.3451f, 1f));
				}
				else
				{
					m_CombineButton.controlIsEnabled = true;
					m_CombineButton.SetTransitionColor(new Color(1f, 1f, 1f, 1f));
				}
				if (m_CombineText != null)
				{
					// For tiers 1 and 2 this shows how many more copies are needed (count 1 gives
					// 2) and hides the text at 3 or more; tiers 3 and 4 leave it empty. The block
					// runs only when both the count text and the button are assigned.
					int num = 3 - count;
					m_CombineText.Text = string.Empty;
					if (tier == 1 || tier == 2)
					{
						if (num <= 0)
						{
							Utilities.HideAllRecursively(m_CombineText.gameObject, true);
						}
						else
						{
							Utilities.HideAllRecursively(m_CombineText.gameObject, false);
							m_CombineText.Text = LocalizationManager.Translate("UIMainMenuAssets_EvolveRequiredNum", null, new object[]
							{
								num
							});
						}
					}
				}
			}
		}
		m_OptionID = optionID;
		m_TierShowing = tier;
		m_ParentOptionID = parentOptionID;
		QuavaVoAPIModels.Option value = null;
		Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref m_OptionID, ref value);
		if (m_ShipThumbnail != null)
		{
			int container = -1;
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref optionID, ref container);
			if (container != -1)
			{
				m_ShipThumbnail.ChangeShipType(container);
			}
			if (m_TierShowing != -1)
			{
				m_ShipThumbnail.AddTierToName(tier);
			}
		}
		// Sell eligibility: tier 1 needs the "sellback" extra on its own option, while tiers 2 and
		// 3 need it on both their own option and the parent. Any other tier is never sellable.
		bool flag = false;
		switch (tier)
		{
		case 1:
			if (value != null && value.HasExtra("sellback"))
			{
				flag = true;
			}
			break;
		case 2:
		case 3:
		{
			QuavaVoAPIModels.Option value2 = null;
			Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref parentOptionID, ref value2);
			if (value2 != null && value2.HasExtra("sellback") && value != null && value.HasExtra("sellback"))
			{
				flag = true;
			}
			break;
		}
		}
		// Adds up owned ships across every "ship" option and their "dragontier" children, stopping
		// once the total passes 1. If the player owns one or fewer, selling is turned off, so a
		// sole item cannot be sold.
		int num2 = 0;
		QuavaVoAPIModels.Option[] optionsByType = EndGamesAPIUtilities.GetOptionsByType("dragontier");
		QuavaVoAPIModels.Option[] optionsByType2 = EndGamesAPIUtilities.GetOptionsByType("ship");
		for (int i = 0; i < optionsByType2.Length; i++)
		{
			if (num2 > 1)
			{
				break;
			}
			if (optionsByType2[i].UserValues == null)
			{
				continue;
			}
			num2 += optionsByType2[i].UserValues.Count;
			for (int j = 0; j < optionsByType.Length; j++)
			{
				QuavaVoAPIModels.UserOption child = optionsByType2[i].UserValues.GetChild(optionsByType[j].OptionID);
				if (child != null)
				{
					num2 += child.Count;
				}
			}
		}
		if (num2 <= 1)
		{
			flag = false;
		}
		// The price comes from the option's sellback extra and stays 0 when the row is not
		// eligible or the extra is empty.
		m_SellPrice = 0;
		if (value != null && flag)
		{
			string extra = value.GetExtra("sellback");
			if (!string.IsNullOrEmpty(extra))
			{
				m_SellPrice = int.Parse(extra);
			}
		}
		if (m_SellButton != null)
		{
			SpriteText componentInChildren = m_SellButton.GetComponentInChildren<SpriteText>();
			if (null != componentInChildren)
			{
				componentInChildren.Text = m_SellPrice.ToString("N0");
			}
			// Hidden when none are owned or the row is not eligible; "N0" formats the price with
			// group separators.
			Utilities.HideAllRecursively(m_SellButton.gameObject, count <= 0 || !flag);
		}
	}
 
	private void SellBackSingleItem()
	{
		string container = "MessageBoxSellItem";
		MonoBehaviour obj = this;
		string message = "ConfirmSellBackSingleItem";
		string positiveText = string.Empty;
	    string localizedText = LocalizationManager.Translate("UIMainMenuAssets_SellBackDragonConfirm", null, m_SellPrice);
        string buttonText = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes", null), LocalizationManager.Translate("UImainmenuassets_No", null));
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref container, ref obj, ref message, ref positiveText, ref localizedText, ref buttonText);
		// After opening the box, passes the option and price to the same "MessageBoxSellItem"
		// container.
		Messenger<string, int, int>.BroadcastToAllListeners("UpdateSellItem", ref container, ref m_OptionID, ref m_SellPrice);
	}
 
	private void ConfirmSellBackSingleItem()
	{
		// Sends the option and parent IDs stored by the last SetOption call.
		Messenger<int, int>.BroadcastToAllListeners("DrameLor:SellbackOption", ref m_OptionID, ref m_ParentOptionID);
	}
}
