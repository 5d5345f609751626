/*
 * Displays one option's thumbnail card. It shows the name and images from the option lookup, owned
 * and not-owned labels, mastery XP text and progress, and a frame prefab and title for the mastery
 * level. Load and RefreshOwnedStatus run from Start, from options and user-info messages, and from
 * purchase responses. Label colors are applied in LateUpdate only when controlsAreDirty is set, so
 * several changes in one frame lead to a single RefreshControls.
 */
using UnityEngine;
using static QuavaVoAPIModels;
using QuavaVo.Localization;

public class MasteryThumbnail : MonoBehaviour
{
	/// <summary>
	/// -1 means no option: Load is skipped, and RefreshOwnedStatus leaves the card unowned without
	/// touching mastery.
	/// </summary>
	public int optionID = -1;

	public SpriteText textName;
	public SpriteText textMasteryTitle;
	public SpriteText textDescription;
	public SpriteText textOwned;
	public SpriteText textNotOwned;
	public SpriteText textXp;
	
	public UIProgressBar pbXp;
	
	public WebUIImage webThumbnail;
	public WebUIImage webMiniThumbnail;	

	public GameObject[] masteryFrames;
	public Vector3 masteryFrameOffset;
	public string[] masteryTitles;
	public string[] descriptions;

	/// <summary>
	/// -1 so the first call with any other level builds a frame.
	/// </summary>
	private int curMasteryFrameLevel = -1;
	private string strName;
	private bool objIsEnabled = false;
	/// <summary>
	/// Starts true so the first LateUpdate applies the label colors.
	/// </summary>
	private bool controlsAreDirty = true;
	private Color colorOwned, colorNotOwned;
	private GameObject masteryFrameInstance;
	
	bool isOwned = false;	
	/// <summary>
	/// Set at the end of Start. Before that, option messages and SetFromOption leave loading to
	/// Start.
	/// </summary>
	bool started = false;

	public void Awake()
	{
		// The labels' authored colors are kept here, because RefreshControls swaps them with
		// Color.clear and needs them to restore visibility.
		if (null != textOwned)
			colorOwned = textOwned.color;
		if (null != textNotOwned)
			colorNotOwned = textNotOwned.color;
	}

	public void Start()
	{
		if (optionID != -1)
		{
			Load();
		}
		bool userLoaded = false;

		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref userLoaded);
		if (userLoaded)
		{
			RefreshOwnedStatus();
		}

		started = true;
	}

	public void OnEnable()
	{
		// Stops listeners being registered twice if OnEnable repeats without OnDisable.
		if (!objIsEnabled)
		{
			objIsEnabled = true;
			Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserOptions);
			Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserOptions);
			Messenger.AddListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
			Messenger<int, EndGamesAPI.PurchaseResponse, string, TransactionResult>.AddListener(gameObject, "DrameLor:PurchaseResponse", OnMadePurchase);
			// Reapplies the label colors after re-enabling.
			controlsAreDirty = true;
		}
	}

	public void OnDisable()
	{
		if (objIsEnabled)
		{
			objIsEnabled = false;
			Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserOptions);
			Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserOptions);
			Messenger.RemoveListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
			Messenger<int, EndGamesAPI.PurchaseResponse, string, TransactionResult>.RemoveListener(gameObject, "DrameLor:PurchaseResponse", OnMadePurchase);
		}
	}

	public void LateUpdate()
	{
		if (controlsAreDirty)
		{
			RefreshControls();
		}
	}

	private void OnLoadUserOptions()
	{
		RefreshOwnedStatus();
	}

	private void OnLoadOptionsComplete()
	{
		// Ignored before Start, because Start does its own Load.
		if ( optionID != -1 && started )
		{
			Load();
		}
	}	

	private void OnMadePurchase(ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
	{
		RefreshOwnedStatus();
	}

	public void RefreshControls()
	{
		if (strName != null)
		{
			Utilities.UpdateTextOnParentAndChildren(textName, strName);
		}

		if (null != textOwned)
		{
			textOwned.Color = (isOwned ? colorOwned : Color.clear);
		}
		if (null != textNotOwned)
		{
			textNotOwned.Color = (!isOwned ? colorNotOwned : Color.clear);
		}
		controlsAreDirty = false;
	}
	
	public void RefreshOwnedStatus()
	{
		// A local that shadows the field; the two are compared at the end, so controls go dirty
		// only when ownership changes.
		bool isOwned = false;
		if (optionID >= 0)
		{
			Option tempOption = null;
			// Owned requires both that the option is found and that its user values hold a tier.
			if (EndGamesAPIUtilities.GetOption(optionID, out tempOption, Locale.xx) && EndGamesAPIUtilities.HasAnyTier(tempOption.UserValues))
			{
				isOwned = true;
			}

			int xp, mastery, minMasteryXP, maxMasteryXP;
			EndGamesAPIUtilities.GetMasteryInfo(optionID, out xp, out mastery, out minMasteryXP, out maxMasteryXP);
			SetMasteryLevel(mastery);
			if (null != textXp)
			{
				if (maxMasteryXP > 0)
				{
					// XP is shown within the current level band: xp 1500, min 1000 and max 2000
					// give "500/1000".
					textXp.Text = (xp - minMasteryXP).ToString() + "/" + (maxMasteryXP - minMasteryXP).ToString();
				}
				else
				{
					textXp.Text = string.Empty;
				}
			}
			if (null != pbXp)
			{
				if (maxMasteryXP > 0)
				{
					// The same band as a fraction gives 0.5. A max of 0 or less shows an empty
					// label and a full bar.
					pbXp.Value = (float)(xp - minMasteryXP) / (float)(maxMasteryXP - minMasteryXP);
				}
				else
				{
					pbXp.Value = 1f;
				}
			}
		}

		if (isOwned != this.isOwned)
		{
			this.isOwned = isOwned;
			controlsAreDirty = true;
		}
	}

	public void SetFromOption(int ID)
	{
		optionID = ID;

		// Before Start only the ID is stored for Start to use. After Start, Start reruns to load
		// and refresh with the new ID.
		if (started)
		{
			Start();
		}
	}
	
	public void SetDescription(int index)
	{
		if (null != textDescription)
		{
			// An index outside descriptions clears the text.
			if (index < 0 || index >= descriptions.Length)
			{
				textDescription.Text = string.Empty;
			}
			else
			{
				textDescription.Text = LocalizationManager.TryTranslate(descriptions[index]);
			}
		}
	}
	
	public void SetMasteryLevel(int level)
	{
		// A repeated level keeps the current frame instance.
		if (level == curMasteryFrameLevel)
		{
			return;
		}
		curMasteryFrameLevel = level;
		
		if (null != masteryFrameInstance)
		{
			// The previous level's frame is removed before the new one is made.
			Destroy(masteryFrameInstance);
			masteryFrameInstance = null;
		}
		
		// A level past the end of masteryFrames, or one with a null entry, gets no frame.
		if (null != masteryFrames && 
			level < masteryFrames.Length && 
			null != masteryFrames[level] )
		{
			masteryFrameInstance = Instantiate(masteryFrames[level], transform.position + masteryFrameOffset, transform.rotation) as GameObject;
			masteryFrameInstance.transform.parent = this.transform;
			// Changing the parent keeps world scale, so the prefab's local scale is copied back
			// relative to this transform.
			masteryFrameInstance.transform.localScale = masteryFrames[level].transform.localScale;
			
			Utilities.ScanChildrenUpward(transform);
		}
		
		// Out of range, the previous title text stays.
		if (level < masteryTitles.Length && null != textMasteryTitle)
		{
			textMasteryTitle.Text = LocalizationManager.TryTranslate(masteryTitles[level]);
		}
	}

	private void Load()
	{
		Option thisOption = null;
		Messenger<int, Option>.BroadcastToAllListeners("DrameLor:GetOption", ref optionID, ref thisOption);
		if (thisOption != null)
		{
			strName = thisOption.Name;
			
			if (null != webThumbnail && !string.IsNullOrEmpty(thisOption.ImageUrl))
			{
				webThumbnail.LoadImage(thisOption.ImageUrl);
			}
			if (null != webMiniThumbnail && !string.IsNullOrEmpty(thisOption.ThumbnailUrl))
			{
				webMiniThumbnail.LoadImage(thisOption.ThumbnailUrl);
			}
			controlsAreDirty = true;
		}
	}

	private void OpenDetails()
	{
		if (optionID >= 0)
		{
			// Details open only for a valid option ID.
			Messenger<int>.BroadcastToAllListeners("OpenWebDetails", ref optionID);
		}
	}
}
