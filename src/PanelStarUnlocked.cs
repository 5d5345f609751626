using UnityEngine;
using ENDGames.Localization;

/// <summary>
/// Shows the act title, star count and one reward when the match-end scoreboard appears after a
/// newly completed adventure act.
/// </summary>
public class PanelStarUnlocked : PanelUtility
{
	public SpriteText	m_ActTitle;
	public SpriteText	m_TotalStarCount;

	public GameObject	m_ItemRewardObj;
	public GameObject	m_IgcRewardObj;

	public SpriteText	m_ItemRewardTitle;
	public SpriteText	m_ItemRewardDescription;
	public WebUIImage	m_ItemRewardImage;
	public SpriteText	m_IgcRewardAmount;
	
	//---------------------------------------------------------------------------------------
	public override void OnEnable()
	{
		base.OnEnable();

		Messenger<string, string>.AddListener( this.gameObject, MsgKeys.DisplayMatchEndScoreboard, this.OnDisplayMatchEndScoreboard );
	}
	//---------------------------------------------------------------------------------------
	public override void OnDisable()
	{
		base.OnDisable();

		Messenger<string, string>.RemoveListener( this.gameObject, MsgKeys.DisplayMatchEndScoreboard, this.OnDisplayMatchEndScoreboard );
	}
	//---------------------------------------------------------------------------------------
	private void OnDisplayMatchEndScoreboard(ref string playerStats, ref string gameData)
	{
		// Make sure the player unlocked something...
		if(string.IsNullOrEmpty(GlobalSettings.sAdventureMapName) || (GlobalSettings.sAdventureRecentComplete == null) || (GlobalSettings.sAdventureRecentComplete.success == false) || (GlobalSettings.sAdventureRecentComplete.AlreadyComplete == true))
		{
			return;
		}

		// Get the Act information and fill things out...
		QuavaVoAPIModels.Option actOption = EndGamesAPIUtilities.GetActOption(GlobalSettings.sAdventureAct);

		// With no act option the panel is never brought in.
		if(actOption == null)
		{
			return;
		}
		
		// Set the Act title and such
		if(null != m_ActTitle)
		{
			m_ActTitle.Text = actOption.Name + " - " + actOption.LongName;
		}

		// Set the total star count
		if(null != m_TotalStarCount)
		{
			m_TotalStarCount.Text = ActStarProgress.GetStarCountString(actOption);
		}

		// Make the rewards be off by default. Then turn on what is relevant.
		if(null != m_ItemRewardObj)
		{
			m_ItemRewardObj.SetActive(false);
		}

		if(null != m_IgcRewardObj)
		{
			m_IgcRewardObj.SetActive(false);
		}
		
		// If an item is rewarded, show it, otherwise, show the IGC.
		QuavaVoAPIModels.Option rewardOption;
		
		// An item reward takes precedence over IGC. If there is neither, both reward objects stay
		// off but the panel still comes in.
		if(GetExtraRewardOption(out rewardOption) == true)
		{
			// Show item reward
			if(null != m_ItemRewardObj)
			{
				m_ItemRewardObj.SetActive(true);
			}
			
			// Set item title and other artwork here
			if(null != m_ItemRewardTitle)
			{
				m_ItemRewardTitle.Text = rewardOption.Name;
			}

			// Don't fill in the description if this isn't a ship skin reward
			if (null != m_ItemRewardDescription && rewardOption.Type != "ship")
			{
				m_ItemRewardDescription.Text = rewardOption.Description;
			}

			if(null != m_ItemRewardImage)
			{
				m_ItemRewardImage.LoadImage(rewardOption.ThumbnailUrl);
			}
		}
		else if(GlobalSettings.sAdventureRecentComplete.ExtraIgc > 0)
		{
			// IGC reward
			if(null != m_IgcRewardObj)
			{
				m_IgcRewardObj.SetActive(true);
			}
			
			if(null != m_IgcRewardAmount)
			{
				m_IgcRewardAmount.Text = GlobalSettings.sAdventureRecentComplete.ExtraIgc.ToString();
			}
		}

		// Now make this panel actually bring in
		BringIn();
	}
	//---------------------------------------------------------------------------------------
	protected bool GetExtraRewardOption(out QuavaVoAPIModels.Option rewardOption)
	{
		if((GlobalSettings.sAdventureRecentComplete.ExtraRewards != null) && (GlobalSettings.sAdventureRecentComplete.ExtraRewards.Length > 0))
		{
			int i;

			// Return the first option that is not an Act Reward. Hopefully there's one.
			for(i = 0; i < GlobalSettings.sAdventureRecentComplete.ExtraRewards.Length; i++)
			{
				int id = GlobalSettings.sAdventureRecentComplete.ExtraRewards[i];
				
				QuavaVoAPIModels.Option option;

				if(EndGamesAPIUtilities.GetOption(id, out option, Locale.xx) == true)
				{
					if(option.Type != "actrewards")
					{
						rewardOption = option;
						return true;
					}
				}
			}
		}
		
		// We never found one.
		rewardOption = null;
		return false;
	}
}
