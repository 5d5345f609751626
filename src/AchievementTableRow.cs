using UnityEngine;

// This class defines a table row for the Achievements page.
public class AchievementTableRow : MonoBehaviour
{
	public GameObject 		m_AchIconPanel 				= null;    		// Panel for the achievement icon frame.
	public WebUIImage 		m_AchIconWeb 				= null;			// Web image for achievement's icon.
	public SpriteText 		m_Title;									// Achievement title.
	public SpriteText 		m_Description;								// Achievement description.
	public SpriteText 		m_Rewards;									// Achievement rewards amount.
	public GameObject 		m_IconRewards;								// Achievement rewards icon (crystal).
	public SpriteText 		m_Score;									// Achievement Score multiplier.
	public SpriteText 		m_ScoreLabel;								// Achievement Score label.
	public SpriteText 		m_Multiplier;								// Achievement count multiplier.
	public UIButton			m_FacebookButton;							// Facebook share button.
	
	//--------------------------------------------------------------------
	// Sets the group data for this table row.
	public void SetData(int achievementID, int count, int igcValue, int shipOptionID)
	{
		// A zero count leaves every field at the prefab's defaults.
		if (count == 0)
		{
			return;
		}
		
		Ship ship = null;
		Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromID, ref shipOptionID, ref ship);

		QuavaVoAPIModels.Option achOption = null;
		Messenger<int, int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("GetAchOptionRecord", ref achievementID, ref shipOptionID, ref achOption);

		Achievement archAchievement = null;
		Messenger<int, Achievement>.BroadcastToAllListeners("GetAchievementFromID", ref achievementID, ref archAchievement);

		// Both the option record and the Achievement must resolve, otherwise the row is left
		// untouched.
		if (achOption == null || archAchievement == null)
		{
			return;
		}

		// Web image.
		if (null != m_AchIconWeb)
		{
			m_AchIconWeb.LoadImage(achOption.ImageUrl);
		}

        // Multiplies the status of achievement repetition.
        if (m_Multiplier != null)
		{
			// Cleared first, so a row only shows a count for repeatable achievements unlocked more
			// than once, e.g. "x3".
			m_Multiplier.Text = string.Empty;
			
			if (achOption.IsRepeatable && count > 1)
			{
                m_Multiplier.Text = string.Format("x{0}", count);
			}
		}
		
		// Title.
		if (null != m_Title)
		{
			m_Title.Text = achOption.Name;
		}
		
		// Rewards.
		if (null != m_Rewards)
		{
			if(igcValue > 0)
			{
				// N0 uses the current culture's digit grouping, e.g. 12500 shows as "12,500" under
				// en-US.
				m_Rewards.Text = igcValue.ToString("N0");
			} 
			else 
			{
				m_Rewards.Text = string.Empty;
			}
		}
		
		// Rewards Icon.
		if (null != m_IconRewards)
		{
            // The icon is hidden by alpha rather than deactivated.
            Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(m_IconRewards, igcValue <= 0 ? 0.0f : 1.0f);
		}
		
		// Achievement Score Label.
		if (null != m_Score)
		{
			// The score only shows when there is no currency reward, so the two never show
			// together. It scales with the count, e.g. 3 unlocks of a 10-point achievement show
			// "+30".
			if (igcValue <= 0 && achOption.AchievementScore > 0)
			{
				m_Score.Text = "+" + (count * achOption.AchievementScore).ToString("N0");
			}
			else 
			{
				m_Score.Text = string.Empty;
			}
		}
		
		if (m_ScoreLabel != null)
		{
			// Uses the same condition as m_Score, so the label and the value appear together.
			Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(m_ScoreLabel.gameObject, igcValue <= 0 && achOption.AchievementScore > 0 ? 1.0f : 0.0f);
		}
		
		// Description. 
		if (null != m_Description)
		{
			m_Description.Text = achOption.Description;
		}
	}
}
