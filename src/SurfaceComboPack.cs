/*
 * Picks a combo pack offer from the visible options of one category and fills a splash with its
 * name, price, included currencies and a preview of the bundled ship, weapon, avatar and skin.
 * Init gathers candidate IDs and restores the last shown one. GetComboPackToShow walks the
 * candidates and drops packs that can't be shown, then ShowComboPack writes the UI and broadcasts
 * the preview. m_OptionIDShowing is shared across these and with the purchase and dismiss
 * handlers, and a message can replace it at any time.
 */
using UnityEngine;
using System.Collections.Generic;

public class SurfaceComboPack : MonoBehaviour
{
	public string m_OptionCategoryKey = "offers";
	/// <summary>
	/// -1 means no pack is chosen yet, and GetComboPackToShow then picks one at random from
	/// m_AvailableComboPacks.
	/// </summary>
	private int m_OptionIDShowing = -1;
	/// <summary>
	/// Candidate pack IDs. Packs that fail to show are removed, and Init never refills the list, so
	/// it only shrinks after Init.
	/// </summary>
	private List<int> m_AvailableComboPacks;
	
	public SpriteText m_ComboName;
	public SpriteText m_OneTimeHint;
	public SpriteText m_Cost;
	public SpriteText m_OriginalCost;
	public SpriteText m_WarMarksIncluded;
	public SpriteText m_DragonBucksIncluded;
	public SpriteText m_ComboPackText;
	public WebUIImage m_ComboImage;
	public PackedSprite m_WarmarksImage;
	public PackedSprite m_DragonbucksImage;
	public GameObject m_PreviewWindow;

	private bool m_DidInit = false;

	public void Start()
	{
		if( !m_DidInit )
		{
			Init();
		}
	}
	
	/// <summary>
	/// Guarded by m_DidInit, so Start, OnShowBetaSeasonPack and GetComboPackToShow can all call it
	/// and only the first call fills the list.
	/// </summary>
	private void Init()
	{
		if( m_DidInit )
			return;
			
		m_AvailableComboPacks = new List<int>();
		
		Dictionary<int, QuavaVoAPIModels.Option> options = null;
		// The category key goes in by ref and the dictionary comes back through the second ref
		// argument. If no listener fills it, the list stays empty and GetComboPackToShow hides the
		// splash.
		Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref m_OptionCategoryKey, ref options);
		
		// Create a list of all the possible combo packs, incase we want to switch between them later
		if (options != null)
		{
			foreach (KeyValuePair<int, QuavaVoAPIModels.Option> kvp in options)
			{
				if (kvp.Value.Visible)
				{
					m_AvailableComboPacks.Add(kvp.Key);
				}
			}
		}

		// A stored ID that isn't in the candidate list is still tried first. If it can't be shown,
		// it is cleared and a random candidate follows.
		m_OptionIDShowing = GlobalSettings.GetLastComboPack();
		
		m_DidInit = true;
	}
	
	public void OnEnable()
	{
		Messenger.AddListener(gameObject, "RequestShowSplashForComboPack", GetComboPackToShow);
		Messenger.AddListener(gameObject, "RequestShowBetaSeasonComboPack", OnShowBetaSeasonPack); 
		Messenger<int>.AddListener(gameObject, "ComboPackIDChanged", OnComboPackIDChanged);
	}
	
	public void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "RequestShowSplashForComboPack", GetComboPackToShow);
		Messenger.RemoveListener(gameObject, "RequestShowBetaSeasonComboPack", OnShowBetaSeasonPack); 
		Messenger<int>.RemoveListener(gameObject, "ComboPackIDChanged", OnComboPackIDChanged);
	}

    private bool DoesUserOwnOption(int optionID)
    {
		QuavaVoAPIModels.Option option = null;

		if (EndGamesAPIUtilities.GetOption(optionID, out option))
        {
            return DoesUserOwnOption(option);
        }

		return false;
    }

	/// <summary>
	/// Owned means the option has user values marked Unlocked. A null option or null user values
	/// count as not owned.
	/// </summary>
	private bool DoesUserOwnOption(QuavaVoAPIModels.Option option)
    {
        if (option != null && option.UserValues != null && option.UserValues.Unlocked)
        {
            return true;
        }

        return false;
    }

	/// <summary>
	/// Sums the dollarworth extra of bundle items the user has none of, and returns true as soon as
	/// that sum exceeds originalCost. For example, with a cost of 12, unowned items worth 5 and 10
	/// reach 15 on the second item and return true, while items worth 5 and 7 reach only 12 and
	/// return false.
	/// </summary>
	private bool IsBetaPackValuableToUser(string[] bundleOptionsIDs, int originalCost)
	{
		int accumulatedDollarWorth =  0;

		bool bIsValuable = false;

		foreach (string optionID in bundleOptionsIDs)
        {
            int optionIDInt = 0;
			if (!int.TryParse(optionID, out optionIDInt))
            {
                continue;
            }

			QuavaVoAPIModels.Option bundleItemOption = null;
			if (!EndGamesAPIUtilities.GetOption(optionIDInt, out bundleItemOption) || EndGamesAPIUtilities.GetOptionCount(optionIDInt) > 0)
            {
                continue;
            }

			string valueInDollars = string.Empty;
			if(bundleItemOption.Extras != null && bundleItemOption.Extras.TryGetValue("dollarworth", out valueInDollars))
			{
				int individualItemCost = 0;
				if(int.TryParse(valueInDollars, out individualItemCost))
				{
					accumulatedDollarWorth += individualItemCost;
				}

				// Checked after each item that has a dollarworth key, even when its value doesn't
				// parse, so a bad value simply adds zero.
				if(accumulatedDollarWorth > originalCost)
				{
					bIsValuable = true;
					break;
				}
			}
        }
		
		return bIsValuable;
	}

	private void OnShowBetaSeasonPack()
	{
		// Init must run before the ID is set, because Init overwrites m_OptionIDShowing with the
		// stored last pack and would otherwise replace the beta pack ID.
		Init();
		m_OptionIDShowing = SurfaceItems.s_BetaSeasonComboPack;

		// Unhide special items
		if( null != m_DragonbucksImage )
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(m_DragonbucksImage.gameObject, true);
		}

		if( null != m_WarmarksImage )
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(m_WarmarksImage.gameObject, true);
		}

		if( null != m_DragonBucksIncluded )
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(m_DragonBucksIncluded.gameObject, true);
		}

		if( null != m_WarMarksIncluded )
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(m_WarMarksIncluded.gameObject, true);
		}

		if( null != m_PreviewWindow )
		{
			Utilities.HideAllRecursively(m_PreviewWindow, true);
		}

		if( null != m_ComboPackText )
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(m_ComboPackText.gameObject, true);
		}

		GetComboPackToShow();
	}

	private void GetComboPackToShow()
	{
		OptionOwnedUIToggle doToggle = GetComponent<OptionOwnedUIToggle>();
		// When an OptionOwnedUIToggle sits on this object, nothing is shown unless the user has
		// that toggle's option.
		if( null != doToggle && false == EndGamesAPIUtilities.GetHasOption( doToggle.m_OptionID ) )
			return;
			
		if( !m_DidInit )
		{
			Init();
		}

		QuavaVoAPIModels.Option option = null;
		int dragonOptionID = -1;
		int weaponOptionID = -1;
		int avatarOptionID = -1;
		int dragonSkinOptionID = -1;
		int numWarMarksIncluded = 0;
		string originalCost = string.Empty;

		// Each pass shows the current pack, hands off, or removes the current ID and clears it. A
		// random pick always comes from the list, so removals shrink it until a pack is found or
		// the list is empty.
		while (true)
		{
			dragonOptionID = -1;
			weaponOptionID = -1;
			avatarOptionID = -1;
			dragonSkinOptionID = -1;

			option = null;
			// With no candidates left, option stays null, so ShowComboPack records
			// m_OptionIDShowing and hides the splash again.
			if (m_AvailableComboPacks == null || m_AvailableComboPacks.Count <= 0)
			{
				Messenger.BroadcastToAllListeners("HideComboPackSplash");
				break;
			}

			// Initially choose from the first retrieved set of combo packs since we have yet to show one
			if (m_OptionIDShowing == -1)
			{
				int choice = Random.Range(0, m_AvailableComboPacks.Count);
				m_OptionIDShowing = m_AvailableComboPacks[choice];
			}

			if (m_OptionIDShowing == SurfaceItems.s_HalfOffDragonBucks)
			{
				// The half-off pack leaves the splash path entirely: its ID goes out by message,
				// and neither ShowComboPack nor the last-shown record runs.
				Messenger<int>.BroadcastToAllListeners("LoadDragonBucksHalfOffOffer", ref m_OptionIDShowing);
				return;
			}

			// See if it exists, and continue going in order
			if (EndGamesAPIUtilities.GetOption(m_OptionIDShowing, out option))
			{
				option.Extras.TryGetValue("dollarworth", out originalCost);

				// This is the normal code path
				string bundle;
				if (option.Extras.TryGetValue("bundle", out bundle))
				{
					// Build in support for "end dates" for the bundle
					string[] bundleOptionDatePair = bundle.Split(new char[1]{'*'});

					if (bundleOptionDatePair.Length > 0)
					{
						string[] bundleOptions = bundleOptionDatePair.Length > 1 ? bundleOptionDatePair[1].Split(',') : bundleOptionDatePair[0].Split(',');

						if (m_OptionIDShowing == SurfaceItems.s_BetaSeasonComboPack)
						{
							// The beta pack is offered only when its unowned items are worth more
							// than the pack's IAP cost truncated to int. Otherwise the bundles
							// shop page opens instead.
							if (!IsBetaPackValuableToUser(bundleOptions, (int) option.IapCost))
							{
								Messenger.BroadcastToAllListeners("ShowBundlesShopPage");
								return;
							}
						}

						foreach (string o in bundleOptions)
						{
							string[] bundleOptionPair = o.Split('@');
							QuavaVoAPIModels.Option bundlePartOption = null;
							int optionID = 0;

							// bundleOptionsWithCount is what we want
							if (bundleOptionPair.Length > 1)
							{
								if (bundleOptionPair[0] == "128")
								{
									int.TryParse(bundleOptionPair[1], out numWarMarksIncluded);
								}
							}
							// We don't have an id and count string, so we'll have to do things the old way
							else if (int.TryParse(o, out optionID) && EndGamesAPIUtilities.GetOption(optionID, out bundlePartOption))
							{
								// Owning any one plain-ID part drops the pack unless it is the
								// beta pack. The -1 skips the break below, so the loop picks
								// again.
								if (DoesUserOwnOption(bundlePartOption) && m_OptionIDShowing != SurfaceItems.s_BetaSeasonComboPack)
								{
									// If they owns all the items in the bundle, then
									// no need to show the combo pack, cycle through the list
									m_AvailableComboPacks.Remove(m_OptionIDShowing);
									m_OptionIDShowing = -1;
									break;
								}
								else if (bundlePartOption.Type == "ship")
								{
									dragonOptionID = optionID;
								}
								else if (bundlePartOption.Type == "weapon")
								{
									weaponOptionID = optionID;
								}
								else if (bundlePartOption.Type == "avatar")
								{
									avatarOptionID = optionID;
								}
								else if (bundlePartOption.Type == "skin")
								{
									dragonSkinOptionID = optionID;
								}

							}
						}

						if (m_OptionIDShowing != -1) 
						{
							break;
						}
					}
				}
			}

			// Reached when the option lookup fails or the option has no bundle extra. The pack is
			// dropped and another one is picked on the next pass.
			m_AvailableComboPacks.Remove(m_OptionIDShowing);
			m_OptionIDShowing = -1;
		}

		ShowComboPack(option, dragonOptionID, weaponOptionID, avatarOptionID, dragonSkinOptionID, numWarMarksIncluded, originalCost);
	}
	
	private void ShowComboPack(QuavaVoAPIModels.Option optionToShow, int dragonOptionID, int weaponOptionID, int avatarOptionID, int dragonSkinOptionID, int numWarMarksIncluded, string originalCost)
	{
		// Recorded before the null check, so an empty result still stores m_OptionIDShowing.
		GlobalSettings.SetLastShowedComboPack(m_OptionIDShowing);
		
		if (optionToShow == null)
		{
			Messenger.BroadcastToAllListeners("HideComboPackSplash");
			return;
		}
		
		m_ComboName.Text = optionToShow.Name;
		m_OneTimeHint.Text = optionToShow.Description;
		m_Cost.Text = LocalizationManager.GetLocalizedPrice(optionToShow.IapCost);
		m_ComboImage.LoadImage(optionToShow.ImageUrl);

		// These are optionally displayed if the extra param technically includes runes
		m_DragonBucksIncluded.Text = optionToShow.PcReward.ToString();
		m_WarMarksIncluded.Text = numWarMarksIncluded.ToString();
		m_OriginalCost.Text = LocalizationManager.GetLocalizedPrice(originalCost);
		
		NetworkLobby_Client.PlayerInfo localPlayerInfo = new NetworkLobby_Client.PlayerInfo();
		localPlayerInfo.IsLocalPlayer = true;
		localPlayerInfo.SelectedAvatar = GlobalSettings.GetLastUsedAvatar();
		// Skins of -1 and zero mastery give a plain preview. SelectedShipSkin keeps its default
		// unless a matching skin is found below.
		localPlayerInfo.SelectedWeaponSkin = -1;
		localPlayerInfo.SelectedAvatarSkin = -1;
		localPlayerInfo.ShipMasteryLevel = 0;
		localPlayerInfo.WeaponMasteryLevel = 0;
		
		//Set up the ship 
		if (dragonOptionID >= 0)
		{
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref dragonOptionID, ref localPlayerInfo.SelectedShip);
			
			//Set the skins
			if (dragonSkinOptionID >= 0)
			{
				PlayerShipListUI.SShipInfo shipInfo = null;
				Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromID, ref dragonOptionID, ref shipInfo);
				if (shipInfo != null)
				{
					for (int i = 0; i < shipInfo.skinInfo.Length; ++i)
					{
						// The preview skin is the array index whose entry carries the bundled
						// skin's option ID, not the ID itself.
						if (shipInfo.skinInfo[i] != null && shipInfo.skinInfo[i].optionID == dragonSkinOptionID)
						{
							localPlayerInfo.SelectedShipSkin = i;
							break;
						}
					}
				}
			}
		}
		
		// Set up the weapon if we have one
		if (weaponOptionID >= 0)
		{
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref weaponOptionID, ref localPlayerInfo.SelectedWeapon);
		}
		
		// Set up the avatar if we have one
		if (avatarOptionID >= 0)
		{
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetAvatarIndexFromID, ref avatarOptionID, ref localPlayerInfo.SelectedAvatar);
		}

		int webSectionIndex = 0;
		
		Messenger<int>.BroadcastToAllListeners( "OpenWebDetails", ref webSectionIndex );
		Messenger<NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref localPlayerInfo);
		Messenger.BroadcastToAllListeners("ShowComboPackSplash");
	}
	
	private void PurchaseButton()
	{
		// Buys whichever pack ID is current, which a ComboPackIDChanged message may have replaced
		// since the pack was shown.
		JavaScriptCommunicator.PromptIapPurchase(m_OptionIDShowing);
		Messenger.BroadcastToAllListeners("HideComboPackSplash");
	}
	
	private void DismissComboPack()
	{
		Messenger.BroadcastToAllListeners("HideComboPackSplash");
		Messenger<int>.BroadcastToAllListeners("LastComboPackDismissed", ref m_OptionIDShowing);
	}
	
	private void OnComboPackIDChanged(ref int newComboPackID)
	{
		// The next GetComboPackToShow call tries this ID before any random pick.
		m_OptionIDShowing = newComboPackID;
	}

}
