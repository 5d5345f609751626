/*
 * Shows one achievement as a thumbnail: title, description, crystal reward, unlock date, repeat
 * count, progress text and bar, and a web image dimmed until unlocked. Data comes from two places:
 * a shared option record fetched by optionID over the messenger, and an optional per-player
 * achievement record. Setters store their input but render only after Start has run, and Start
 * renders whatever was set before it. The "DrameLor:LoadOptionsComplete" broadcast re-renders the
 * option once options arrive. Both loaders write the shared unlocked, repeatable and progress
 * fields, so whichever ran last decides what UpdateAchievementProgress shows.
 */
using UnityEngine;

public class AchievementThumbnail : MonoBehaviour
{
	public delegate void ButtonPressDelegate(AchievementThumbnail thumb);

	public SpriteText textTitle;
	public SpriteText textDescription;
	public SpriteText textCrystalReward;
	public GameObject iconCrystalReward;
	public SpriteText textUnlockCount;
	public SpriteText textProgress;
	public UIProgressBar pbProgress;
	public WebUIImage webThumbnail;
	public SpriteText textIsRepeatable;
	public SpriteText textUnlockedOn;
	public UIButton m_BtnCallback;

	/// <summary>
	/// Called with this thumbnail when the button is pressed; while null, presses do nothing.
	/// </summary>
	protected ButtonPressDelegate m_BtnPressDelegate;

	/// <summary>
	/// -1 means no option is assigned, so Start and the load-complete handler skip LoadOption.
	/// </summary>
	public int optionID = -1;

	/// <summary>
	/// Keeps the listener from being added twice or removed when it was never added.
	/// </summary>
	private bool objIsEnabled = false;
	/// <summary>
	/// Set at the end of Start; until then setters only store values and rendering waits for Start.
	/// </summary>
	private bool started = false;

	private QuavaVoAPIModels.Achievement achievement = null;
	private double achievementProgressRequirement = 0;
	private double achievementProgressCurrent = 0;
	private bool achievementResetsAtMatchStart = false;
	private bool achievementUnlocked = false;
	private bool achievementRepeatable = false;

	public void Awake()
	{
		if (null != m_BtnCallback)
		{
			// The button calls by method name, so renaming OnBtnCallback silently stops presses
			// from reaching the delegate.
			m_BtnCallback.scriptWithMethodToInvoke = this;
			m_BtnCallback.methodToInvoke = "OnBtnCallback";
		}
	}

	public void Start()
	{
		if (optionID != -1)
		{
			LoadOption();
		}

		// Runs after LoadOption so the player's own unlocked and repeatable values override the
		// option's.
		if (achievement != null)
		{
			LoadAchievement();
		}

		started = true;
	}

	public void OnEnable()
	{
		if (!objIsEnabled)
		{
			objIsEnabled = true;
			Messenger.AddListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
		}
	}

	public void OnDisable()
	{
		if (objIsEnabled)
		{
			objIsEnabled = false;
			Messenger.RemoveListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
		}
	}

	private void OnLoadOptionsComplete()
	{
		if (optionID != -1 && started == true)
		{
			LoadOption();
		}
	}

	public void SetFromOption(int ID)
	{
		if (optionID != ID)
		{
			optionID = ID;

			if (started == true)
			{
				LoadOption();
			}
		}
	}

	public void SetFromAchievement(QuavaVoAPIModels.Achievement Achieve)
	{
		// A new achievement also switches the option, which is loaded first so the achievement's
		// values are applied on top of it.
		if (optionID != Achieve.OptionID)
		{
			optionID = Achieve.OptionID;

			if (started == true)
			{
				LoadOption();
			}
		}

		// Reference comparison: passing the same object again does not re-render, even if its
		// fields changed.
		if (achievement != Achieve)
		{	// Replace existing data.
			achievement = Achieve;
			
			if (started == true)
			{
				LoadAchievement();
			}
		}
	}

	public void SetCallback(ButtonPressDelegate callback)
	{
		m_BtnPressDelegate = callback;
	}

	private void LoadOption()
	{
        QuavaVoAPIModels.Option option = null;
        Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref optionID, ref option);

		// If the option is not found, the view is left as it was; the load-complete broadcast
		// calls this again later.
		if (option == null)
		{
			return;
		}

		if (null != textTitle)
		{
			textTitle.Text = !string.IsNullOrEmpty(option.Name) ? option.Name : string.Empty;
		}

		if (null != textDescription)
		{
			textDescription.Text = !string.IsNullOrEmpty(option.Description) ? option.Description : string.Empty;
		}

		if (null != textCrystalReward)
		{
			textCrystalReward.Text = option.IgcReward > 0 ? option.IgcReward.ToString("N0") : string.Empty;
		}

		if (null != iconCrystalReward)
		{
			Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(iconCrystalReward, option.IgcReward <= 0 ? 0.0f : 1.0f);
		}

		// Achievements tagged "matchReset" have progress that starts over each match.
		achievementResetsAtMatchStart = option.HasExtra("matchReset");

		achievementProgressRequirement = option.AchievementAmount;
		achievementRepeatable = option.IsRepeatable;

		// Without user values, achievementUnlocked keeps its previous value.
		if (null != option.UserValues)
		{
			achievementUnlocked = option.UserValues.Unlocked;
		}

		UpdateAchievementProgress();
		
		if (null != textIsRepeatable)
		{
			Utilities.SetAlphaOnParentAndChildrenText(textIsRepeatable.gameObject, option.IsRepeatable ? 1.0f : 0.0f);
		}

		if (null != webThumbnail && !string.IsNullOrEmpty(option.ImageUrl))
		{
			// Alpha is set before loading so the image shows at the locked or unlocked opacity.
			UpdateWebImageAlpha();
			webThumbnail.LoadImage(option.ImageUrl);
		}
	}
	
	private void LoadAchievement()
	{
		if (null == achievement)
		{
			return;
		}

		if (null != textUnlockedOn)
		{
			// only add the unlocked on date if the achievement is unlocked.  Keep the text blank otherwise.
			if (achievement.DateObtained.HasValue == true && achievement.IsUnlocked == true && achievement.Unlocks > 0)
			{
				System.DateTime dateObtained = achievement.DateObtained.Value.ToLocalTime();
				textUnlockedOn.Text = LocalizationManager.Translate("UImainmenuassets_Unlockedon", null, dateObtained);
			}
			else 
			{
				textUnlockedOn.Text = string.Empty;
			}
		}

		if (null != textUnlockCount)
		{
			// if the achievement is unlocked and repeatable.  Keep the text blank otherwise.
			if (achievement.IsUnlocked == true && achievement.Unlocks != 0 && achievement.IsRepeatable)
			{
				textUnlockCount.Text = LocalizationManager.Translate("UImainmenuassets_AwardedXTimes", null, achievement.Unlocks);
			}
			else
			{
				textUnlockCount.Text = string.Empty;
			}
		}

		// Negative progress is shown as 0.
		achievementProgressCurrent = Mathf.Max(achievement.Progress, 0);
		achievementUnlocked = achievement.IsUnlocked;
		achievementRepeatable = achievement.IsRepeatable;

		UpdateAchievementProgress();
		UpdateWebImageAlpha();
	}

	private void UpdateAchievementProgress()
	{
		if (null != textProgress)
		{
			// For non-repeatable achievements, show the total progress once it's unlocked, regardless of whether
			// it resets when the match starts.  Show total progress on repeatable achievements, if they usually
			// reset when the match starts.
			double displayProgressCurrent = achievementResetsAtMatchStart ? 0.0f : achievementProgressCurrent;

			// Don't display progress text if the achievement resets at the beginning of a match and we've unlocked it,
			// or if it's unlocked and not repeatable.
			if (achievementProgressRequirement > 0.0f && (!achievementResetsAtMatchStart || !achievementUnlocked))
			{
				// Requirement 10: unlocked and not repeatable shows "10 / 10"; locked with
				// progress 4 shows "4 / 10", or "0 / 10" if it resets each match.
				if (achievementUnlocked == true && achievementRepeatable == false)
				{
					textProgress.Text = achievementProgressRequirement.ToString("N0") + " / " + achievementProgressRequirement.ToString("N0");
				} 
				else 
				{
					textProgress.Text = displayProgressCurrent.ToString("N0") + " / " + achievementProgressRequirement.ToString("N0");
				}
			}
			else
			{
				// Reached when there is no requirement, or when a match-reset achievement is
				// already unlocked.
				textProgress.Text = string.Empty;
			}
	 	}

		if (null != pbProgress)
		{
			// Always show the progress bar full if the achievement has been unlocked so far on this match.
			if (achievementUnlocked == true && (achievementResetsAtMatchStart || !achievementRepeatable))
			{
				// Full bar when unlocked, unless it is repeatable and keeps progress across
				// matches.
				pbProgress.Value = 1.0f;
			}
			else if (achievementProgressRequirement <= 0)
			{
				// For achievements that don't specify a progress requirement, allow them to show as unlocked.
				pbProgress.Value = !achievementUnlocked ? 0.0f : 1.0f;
			}
			else
			{
				// Requirement 10 and progress 4 give 0.4.
				pbProgress.Value = (float)(achievementProgressCurrent / achievementProgressRequirement);
			}
		}
	}

	private void UpdateWebImageAlpha()
	{
		// Locked achievements show at a quarter of full opacity.
		SetWebImageAlpha(achievementUnlocked ? 1.0f : 0.25f);
	}

	private void SetWebImageAlpha(float alpha)
	{
		if (null != webThumbnail)
		{
			// Color is a struct, so it is copied, changed and assigned back.
			Color webThumbnailEndColor = webThumbnail.EndColor;
			webThumbnailEndColor.a = alpha;
			webThumbnail.EndColor = webThumbnailEndColor;
		}
	}

	private void OnBtnCallback()
	{
		if (null != m_BtnPressDelegate)
		{
			m_BtnPressDelegate(this);
		}
	}
}
