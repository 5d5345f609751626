/*
 * Shows the player's current level on a level display. It hides every level info object, reveals
 * the one for the level, and animates a gilded fill through the material's "_Cutoff" value. It
 * fades in one gem sprite for each level the fill passes, and for a panel instance it brings the
 * panel in after a delay. Messenger events for user info load, refresh and level changes all go
 * through UpdatePlayerLevel. A static last-known level, shared by every instance, keeps the panel
 * from popping up at start-up. Hovering a level button or gem fills a tooltip with that level's
 * reward option text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using ENDGames.Localization;

public class DisplayLevelPrefab : MonoBehaviour
{
	//Params
	public float fadeSpeed = .05f;
	//------
	
	public GameObject[] LevelInfoPrefabList = null;
	public GameObject[] LevelNumberPrefabList = null;
	/// <summary>
	/// Built in PopulateLevelGemPrefabs and kept parallel to LevelNumberPrefabList; an entry stays
	/// null where no "Level-Unlocked-Gem" child was found.
	/// </summary>
	private GameObject[] LevelGemPrefabList = null;

	/// <summary>
	/// Indexed by level; a level past the end of this array uses option ID 0.
	/// </summary>
	public int[] LevelRewardOptionIDs;

	public int m_ShowRuneMenuAtLevel = 2;
	
	public UIPanel tooltipPanel;
	public SpriteText[] tooltipText;
	public SpriteText tooltipUnlocksText;
	public SpriteText tooltipUnlockedLabel;
	public SpriteText tooltipLockedLabel;
	public SpriteText tooltipLevelNumber;
	
	public MeshRenderer gildedRenderer;
	/// <summary>
	/// The fill fraction at which each level's gem appears; it is also the final fill for the
	/// player's level when the array is long enough.
	/// </summary>
	public float[] gildedPercentsByLevel;
	
	public UIStateToggleBtn m_SendToFacebookCheck = null;
	public int m_FacebookFeedOptionID = 0;
	
	private UIPanel myPanel = null;
	private Material gildedMaterial = null;
	/// <summary>
	/// Stays -1 until OnLevel runs, so every hovered level shows as locked until then.
	/// </summary>
	private int currentPlayerLevel = -1;

	[System.Serializable]
	public class TooltipData
	{
		public string[] info;
	}
	
	/// <summary>
	/// Static, so all instances share it; -1 means no level seen yet.
	/// </summary>
	private static int lastKnownPlayerLevel = -1;
	private bool started = false;
	
	void Awake()
	{
		myPanel = GetComponent<UIPanel>();
		if (null != gildedRenderer) gildedMaterial = gildedRenderer.material;
	}
	
	void OnEnable()
	{
		Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo);
		Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfo);
		Messenger.AddListener(gameObject, "LevelUpdated", OnLevelUpdated);
	}
	
	void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo);
		Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfo);
		Messenger.RemoveListener(gameObject, "LevelUpdated", OnLevelUpdated);
	}
	
	// Use this for initialization
	void Start () 
	{
		PopulateLevelGemPrefabs();
		
		//Setup the initial player level
		bool loaded = false;
		// The flag is passed by ref for a listener to set, and it stays false if nothing answers.
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref loaded);
		if (loaded)
		{
			UpdatePlayerLevel();
		}	
		
		started = true;
	}

	void PopulateLevelGemPrefabs()
	{
		// Sized like LevelNumberPrefabList so index i names the same level in both, which
		// OnButtonInputDelegate relies on.
		LevelGemPrefabList = new GameObject[LevelNumberPrefabList.Length];
		for (int i=0; i < LevelNumberPrefabList.Length; i++)
		{
			if (null != LevelNumberPrefabList[i])
			{
				//Grab the gem
				Transform gemTransform = GameObjectHelpers.FindChildRecursive(LevelNumberPrefabList[i].transform, "Level-Unlocked-Gem");
				if (null != gemTransform)
				{
					LevelGemPrefabList[i] = gemTransform.gameObject;
					
					AutoSpriteControlBase gemSprite = LevelGemPrefabList[i].GetComponent<AutoSpriteControlBase>();
					if (null != gemSprite)
					{
						gemSprite.AddInputDelegate(OnButtonInputDelegate);
					}
				}
				
				//Also grab the level button
				AutoSpriteControlBase levelSprite = LevelNumberPrefabList[i].GetComponent<AutoSpriteControlBase>();
				if (null != levelSprite)
				{
					levelSprite.AddInputDelegate(OnButtonInputDelegate);
				}
			}
		}
	}
	
	void UpdatePlayerLevel()
	{
		QuavaVoAPIModels.UserRecord curUserInfo = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref curUserInfo);
		if (null != curUserInfo)
		{
			// With a panel, the first load sees -1 and only records the level, for example 4. A
			// later 5 is greater than 4 and triggers OnLevel. Without a panel, any level above the
			// stored value triggers, and nothing is stored.
			if ( (curUserInfo.Lvl > lastKnownPlayerLevel) && ( (lastKnownPlayerLevel != -1) || (null == myPanel) ) ) //Don't show the panel at start-up, only when you earn a level
			{
				OnLevel(curUserInfo.Lvl);
			}
			
			//Only remember the level when this is a panel (not a level display within the Store Access Overlay)
			if (null != myPanel)
			{
				lastKnownPlayerLevel = curUserInfo.Lvl;
			}
		}
	}

	void OnLoadUserInfo()
	{
		UpdatePlayerLevel();
	}
	
	void OnLevelUpdated()
	{
		UpdatePlayerLevel();
	}
	
	void OnLevel(int playerLevel)
	{
		currentPlayerLevel = playerLevel;
		
		TurnOffAllPlayerLevelPrefabs();
		
		// A level outside the info list leaves everything hidden and starts no animation.
		if ((playerLevel >= 0) && (playerLevel < LevelInfoPrefabList.Length))
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(LevelInfoPrefabList[playerLevel], false);
			// Started by name so that ResetLevelAnimation can stop it by the same string.
			StartCoroutine("BeginGildedAnimation", playerLevel);

			SetShareState();

			if (null != myPanel)
			{
				Invoke("Delayed_BringIn", 1.5f);
			}
		}
	}
	
	void Delayed_BringIn()
	{
		if (null != myPanel)
		{
			myPanel.BringIn();
		}
	}

	void SetShareState()
	{
		if( null != m_SendToFacebookCheck)
		{
			//Make sure they should 
			if ((!EndGamesAPIUtilities.GetCanPostStream(-1, m_FacebookFeedOptionID)))
			{
				Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, true);
			}	
			else
			{
				Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, false);		
			}
		}
	}

	public void ResetLevelAnimation()
	{
		// Before Start the gem list does not exist yet.
		if (!started) return;
		
		StopCoroutine("BeginGildedAnimation");
		
		if (null != LevelGemPrefabList)
		{
			foreach (GameObject gem in LevelGemPrefabList)
			{
				if (null == gem) continue;
				AutoSpriteControlBase gemSprite = gem.GetComponent<AutoSpriteControlBase>();
				if (null != gemSprite)
				{
					Color newColor = gemSprite.Color;
					// Zero alpha plus hidden, together with a cutoff of 1 (no fill), returns the
					// display to the state the animation starts from.
					newColor.a = 0;
					gemSprite.Color = newColor;
					gemSprite.Hide(true);
				}
			}
		}
		
		if (null != gildedMaterial)
		{
			gildedMaterial.SetFloat("_Cutoff", 1.0f);
		}
	}
	
	public void ReplayLevelAnimation()
	{
		if (!started) return;
		
		QuavaVoAPIModels.UserRecord curUserInfo = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref curUserInfo);
		// Level 0 is skipped here, although OnLevel itself would accept it.
		if ((null != curUserInfo) && (curUserInfo.Lvl > 0))
		{
			OnLevel(curUserInfo.Lvl);
		}
	}
	
	void TurnOffAllPlayerLevelPrefabs()
	{
		for (int i=0; i < LevelInfoPrefabList.Length; i++)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(LevelInfoPrefabList[i], true);
		}
	}

	void ClosePanel()
	{
		// Posts only when the toggle is in state 0, an option ID is set, and posting is allowed
		// right now.
		if (null != m_SendToFacebookCheck && m_SendToFacebookCheck.StateNum == 0 && m_FacebookFeedOptionID != 0 && EndGamesAPIUtilities.GetCanPostStream(-1, m_FacebookFeedOptionID))
		{
			JavaScriptCommunicator.PostToFeed(m_FacebookFeedOptionID, null);
		}

		if (null != myPanel)
		{
			myPanel.Dismiss();
		}
	}

	public void OnButtonInputDelegate (ref POINTER_INFO ptr)
   	{
    	if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE && ptr.targetObj != null)
		{
			GameObject buttonObj = ptr.targetObj.gameObject;
			bool foundLevel = false;
			int foundLevelNum = -1;
			for (int i=0; i < LevelNumberPrefabList.Length; i++)
			{
				// Safe to index the gem array with i because it was sized from
				// LevelNumberPrefabList.
				if ( (buttonObj == LevelNumberPrefabList[i]) || (buttonObj == LevelGemPrefabList[i]) ) 
				{
					foundLevelNum = i;
					foundLevel = true;
					break;
				}
			}
			
			if (foundLevel)
			{			
				//Set label ("Unlocked!" | "Earn More Stars To Unlock")
				if (null != tooltipUnlockedLabel) tooltipUnlockedLabel.gameObject.SetActive( (foundLevelNum <= currentPlayerLevel) );
				if (null != tooltipLockedLabel) tooltipLockedLabel.gameObject.SetActive( (foundLevelNum > currentPlayerLevel) );
				
				//Set information
				PopulateRewardsText(foundLevelNum);
				
				//Show the tooltip
				tooltipPanel.BringIn();
			}
		}
    	else if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
		{
			tooltipPanel.Dismiss();
		}
   	}
	
	void PopulateRewardsText(int level)
	{
		int optionID = 0;
		if (level < LevelRewardOptionIDs.Length) optionID = LevelRewardOptionIDs[level];

		QuavaVoAPIModels.Option rewardOption;
		EndGamesAPIUtilities.GetOption(optionID, out rewardOption, Locale.xx);
		
		if (null != rewardOption)
		{
			Utilities.UpdateTextOnParentAndChildren(tooltipLevelNumber, rewardOption.Name, false);
			
			// Splits on CRLF, LF or CR. Each line fills one tooltip slot in order; extra lines are
			// dropped and leftover slots are blanked.
			string[] splitData = Regex.Split(rewardOption.Description, @"\r?\n|\r");
			for (int i=0; i < tooltipText.Length; i++)
			{
				if ((null != splitData) && (i < splitData.Length))
				{
					tooltipText[i].Text = splitData[i];
				}
				else
				{
					tooltipText[i].Text = string.Empty;
				}
			}
		}
		else
		{
			Utilities.UpdateTextOnParentAndChildren(tooltipLevelNumber, string.Empty, false);
			
			for (int i=0; i < tooltipText.Length; i++)
			{
				tooltipText[i].Text = string.Empty;
			}
		}
	}
		
	private IEnumerator BeginGildedAnimation(int playerLevel)
	{
		if (null == LevelGemPrefabList) PopulateLevelGemPrefabs();
		// At least two gems are needed, since the fallback fill below divides by the gem count
		// minus one.
		if ( (null == gildedMaterial) || (LevelGemPrefabList.Length <= 1) ) yield break;
		
		// With 5 gems and no table entry for level 2, the target fill is 2 / 4 = 0.5.
		float percent = (gildedPercentsByLevel.Length <= playerLevel) ? ( (float)playerLevel / (float)(LevelGemPrefabList.Length-1) ) : gildedPercentsByLevel[playerLevel];
		float curPercent = 0.0f;
		int curLevel = 0;
		
		//Make sure we start with no fill
		gildedMaterial.SetFloat("_Cutoff", 1.0f);
		yield return null;
		
		bool finished = false;
		while (!finished)
		{
			// fadeSpeed is fill per second; at the default 0.05 a full fill takes 20 seconds.
			curPercent += Time.deltaTime * fadeSpeed;
			if (curPercent >= percent)
			{
				curPercent = percent;
				finished = true;
			}
			
			int actualLevel = 0;
			// Picks the last index, up to playerLevel, whose threshold the current fill has
			// reached.
			for (int i=0; ( (i < gildedPercentsByLevel.Length) && (i <= playerLevel) ); i++)
			{
				if (curPercent >= gildedPercentsByLevel[i])
				{
					actualLevel = i;
				}
			}
			
			//Level up the gems!
			while (curLevel < actualLevel)
			{
				curLevel++;
				if ( (curLevel < LevelGemPrefabList.Length) && (null != LevelGemPrefabList[curLevel]) )
				{
					AutoSpriteControlBase gem = LevelGemPrefabList[curLevel].GetComponent<AutoSpriteControlBase>();
					if (null != gem)
					{
						StartCoroutine( FadeInSprite(gem, 1.0f) );
					}
				}
			}
			
			// Cutoff falls from 1 toward 1 - percent as the fill grows.
			gildedMaterial.SetFloat("_Cutoff", (1.0f - curPercent) );
			yield return null;
		}
	}
	
	private IEnumerator FadeInSprite(AutoSpriteBase sprite, float duration)
	{
		//First make sure we're invisible
		Color c = sprite.Color;
		c.a = 0;
		sprite.Color = c;
		sprite.Hide(false);
		yield return null;
		
		//ok actually fade it in
		bool finished = false;
		while (!finished)
		{
			// Alpha rises by deltaTime / duration, so a duration of 1 takes about one second.
			c.a += (Time.deltaTime / duration);
			if (c.a > 1.0f)
			{
				c.a = 1.0f;
				finished = true;
			}
			sprite.Color = c;
			yield return null;
		}
	}
	
	/// <summary>
	/// Lets other code set the shared level; setting -1 brings back the start-up suppression in
	/// UpdatePlayerLevel.
	/// </summary>
	public static void SetLastKnownPlayerLevel(int level)
	{
		lastKnownPlayerLevel = level;
	}
}
