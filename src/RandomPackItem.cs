/*
 * One slot in a pack-opening display, reached through string messages that carry m_Identifier. An
 * init message fills the slot. It loads the option, or its parent, shows the matching unrevealed
 * container, fills in the name, tier and thumbnail, and starts a wiggle animation. An open message
 * plays effects, and after m_OpenRevealDelay PerformReveal shows the revealed container. It then
 * sends OnOpenedPackItem, stops the wiggle and sends a player preview. ClearItemDisplay, run at
 * Start and on clear messages, returns the slot to empty.
 */
using UnityEngine;

public class RandomPackItem : MonoBehaviour 
{
	public UIButton m_OpenButton;
	public SpriteText m_ShipName;
	public SpriteText m_ShipTier;
	public WebUIImage m_ShipThumbnail;
	public GameObject m_DragonUnrevealed;
	public GameObject m_WeaponUnrevealed;
	public GameObject m_ItemRevealed;
	
	public string m_Identifier = string.Empty;
	public BasicEffect m_ClearEffectGeneral;
	public BasicEffect m_OpenEffectGeneral;
	public BasicEffect m_OpenEffectContainer;
	public float m_OpenRevealDelay;
	public bool m_ShowPlayerPreviewOnReveal = true;
	public bool m_SendOpenPackNotification = true;
	
	public AnimationClip m_WiggleAnimation;
	public float m_WiggleAnimSpeed = 1f;
	
	/// <summary>
	/// -1 marks an empty slot; Init accepts a new option only while it is -1.
	/// </summary>
	protected int m_OptionID = -1;
	protected int m_ParentID = -1;
	protected int m_Tier = 1;
	/// <summary>
	/// True blocks opening; it is false only between a successful Init and the first open.
	/// </summary>
	protected bool m_HasOpened = true;
	
	/// <summary>
	/// Kept after ClearItemDisplay, so "all" clear messages match the type from the last Init, or
	/// SHIP if Init has never succeeded.
	/// </summary>
	protected PanelPackThumbnail.PackType m_PackType = PanelPackThumbnail.PackType.SHIP;
	
	// Use this for initialization
	void Start ()
	{
		ClearItemDisplay();
	}
	
	void OnEnable()
	{
		// Registered in OnEnable and removed in OnDisable, so a disabled slot ignores every pack
		// message.
		Messenger<string>.AddListener(this.gameObject, "OpenRandomPackItem", OnOpenedButtonPressed);
		Messenger<string, int, int, bool>.AddListener(this.gameObject, "OnInitRandomPackItem", OnInitRandomPackItem);
		Messenger<string, PanelPackThumbnail.PackType>.AddListener(this.gameObject, "OnClearRandomPackItem", OnClearRandomPackItem);
	}

	void OnDisable()
	{
		Messenger<string>.RemoveListener(this.gameObject, "OpenRandomPackItem", OnOpenedButtonPressed);
		Messenger<string, int, int, bool>.RemoveListener(this.gameObject, "OnInitRandomPackItem", OnInitRandomPackItem);
		Messenger<string, PanelPackThumbnail.PackType>.RemoveListener(this.gameObject, "OnClearRandomPackItem", OnClearRandomPackItem);
	}
	
	/// <summary>
	/// Drop out all visual and logical reference to this object's random pick (random ship, turret, item, etc.)
	/// </summary>
	public void ClearItemDisplay()
	{
		// Hide all the containers
		if(m_DragonUnrevealed != null)
		{
			// Passing true hides the object tree; PerformReveal passes false to show the revealed
			// container.
			Utilities.HideAllRecursively(m_DragonUnrevealed, true);
		}
		if(m_WeaponUnrevealed != null)
		{
			Utilities.HideAllRecursively(m_WeaponUnrevealed, true);
		}
		if(m_ItemRevealed != null)
		{
			Utilities.HideAllRecursively(m_ItemRevealed, true);
		}
		
		if(m_ShowPlayerPreviewOnReveal)
		{
			// A preview with SelectedShip -1 is sent under this slot's identifier to reset what it
			// shows.
			NetworkLobby_Client.PlayerInfo defaultInfo = new NetworkLobby_Client.PlayerInfo();
			defaultInfo.IsLocalPlayer = true;
			defaultInfo.SelectedShip = -1;
			Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref m_Identifier, ref defaultInfo);
		}

		if(null != m_ClearEffectGeneral)
		{
			BasicEffect.PlayEffect(gameObject, m_ClearEffectGeneral);
		}
		
		// Resetting m_OptionID to -1 lets the next Init succeed; m_HasOpened true stops a cleared
		// slot from being opened.
		m_OptionID = -1;
		m_ParentID = -1;
		m_Tier = 1;
		m_HasOpened = true;
	}
	
	
	/// <summary>
	/// Initialize this packItem to look for its information it needs to display the owner
	/// </summary>
	/// <param name="optionID">
	/// A <see cref="System.Int32"/>
	/// </param>
	/// <returns>
	/// A boolean with the association worked
	/// </returns>
	public bool Init(int optionID, int parentID)
	{
		// Make sure we are waiting on a valid item
		if(optionID > 0 && m_OptionID == -1)
		{
			QuavaVoAPIModels.Option thisOption = null;
			QuavaVoAPIModels.Option thisParentOption = null;
			
			// A parentID of 0 or less means no parent. When a parent is given it must also
			// resolve, or Init fails without changing state.
			if(EndGamesAPIUtilities.GetOption(optionID, out thisOption) 
			   && (parentID <= 0 || EndGamesAPIUtilities.GetOption(parentID, out thisParentOption)))
			{
				// The parent, when present, supplies the type, image and name, while the tier
				// still comes from optionID. For example, optionID 12 with parent 5 shows option 5
				// with option 12's tier.
				QuavaVoAPIModels.Option thisRepresentingOption = thisParentOption == null ? thisOption : thisParentOption;
				// Types other than ship or weapon are refused before any field changes.
				if(thisRepresentingOption.Type != "ship" && thisRepresentingOption.Type != "weapon")
				{
					return false;
				}
				
				m_PackType = thisRepresentingOption.Type == "ship" ? PanelPackThumbnail.PackType.SHIP : PanelPackThumbnail.PackType.WEAPON;
				
				m_OptionID = optionID;
				m_ParentID = parentID;
				// Default values
				m_Tier = 1;
				m_HasOpened = false;
				
				// Get the tier
				if(thisOption.HasExtra("tier"))
				{
					string tierString = thisOption.GetExtra("tier");
					// The tier extra must be integer text; int.Parse throws otherwise.
					m_Tier = int.Parse(tierString);
				}
				
				// Hide the other display
				if(m_DragonUnrevealed != null)
				{
					// Shows only the container for the item's type: a ship shows the dragon
					// container and hides the weapon one.
					Utilities.HideAllRecursively(m_DragonUnrevealed, thisRepresentingOption.Type != "ship");
				}
				if(m_WeaponUnrevealed != null)
				{
					Utilities.HideAllRecursively(m_WeaponUnrevealed, thisRepresentingOption.Type != "weapon");
				}
				if(m_ItemRevealed != null)
				{
					Utilities.HideAllRecursively(m_ItemRevealed, true);
				}
				
				if(m_ShipThumbnail != null)
				{
					m_ShipThumbnail.LoadImage(thisRepresentingOption.ImageUrl);
				}
				if(m_ShipTier != null)
				{
					// The tier is shown as a Roman numeral, so tier 3 reads as III.
					m_ShipTier.Text = Utilities.ToRoman(m_Tier);
				}
				if(m_ShipName != null)
				{
					m_ShipName.Text = thisRepresentingOption.Name;
				}
				
				PlayWiggleAnimation(true);

				return true;
			}
		}
		
		return false;
	}
	
	
	/// <summary>
	/// Acts only for this slot's identifier and only once per Init. Setting m_HasOpened first makes
	/// presses during the reveal delay do nothing.
	/// </summary>
	private void OnOpenedButtonPressed(ref string identifierToOpen)
	{
		if(m_Identifier == identifierToOpen && !m_HasOpened)
		{
			m_HasOpened = true;
			
			if(null != m_OpenEffectGeneral)
			{
				BasicEffect.PlayEffect(gameObject, m_OpenEffectGeneral);
			}
			
			if(null != m_OpenEffectContainer && m_DragonUnrevealed != null)
			{
				BasicEffect.PlayEffect(m_DragonUnrevealed, m_OpenEffectContainer);
			}
			
			if(null != m_OpenEffectContainer && m_WeaponUnrevealed != null)
			{
				BasicEffect.PlayEffect(m_WeaponUnrevealed, m_OpenEffectContainer);
			}
			
			// Invoke looks up the method by name, so renaming PerformReveal requires changing this
			// string; the delay is in seconds.
			Invoke("PerformReveal", m_OpenRevealDelay);
		}
	}
	
	private void PerformReveal()
	{
		// Hide all the containers
		if(m_DragonUnrevealed != null)
		{
			Utilities.HideAllRecursively(m_DragonUnrevealed, true);
		}
		if(m_WeaponUnrevealed != null)
		{
			Utilities.HideAllRecursively(m_WeaponUnrevealed, true);
		}
		if(m_ItemRevealed != null)
		{
			Utilities.HideAllRecursively(m_ItemRevealed, false);
		}
		
		if(m_SendOpenPackNotification)
		{
			Messenger<PanelPackThumbnail.PackType >.BroadcastToAllListeners("OnOpenedPackItem", ref m_PackType);
		}
		
		// lastly, clear out the random wiggle animation
		PlayWiggleAnimation(false);
		
		if(m_ShowPlayerPreviewOnReveal)
		{
			NetworkLobby_Client.PlayerInfo revealedInfo = new NetworkLobby_Client.PlayerInfo();
			revealedInfo.IsLocalPlayer = true;
			revealedInfo.SelectedShip = -1;
			revealedInfo.SelectedWeapon = -1;
			revealedInfo.SelectedAvatar = -1;
			revealedInfo.SelectedWeaponSkin = -1;
			revealedInfo.SelectedAvatarSkin = -1;
			revealedInfo.ShipMasteryLevel = 0;
			revealedInfo.WeaponMasteryLevel = 0;
			revealedInfo.ShipTier = m_Tier;
			
			// Prefers the parent ID, the same option Init used for the name and image.
			int optionID = m_ParentID <= 0 ? m_OptionID : m_ParentID;
			if(m_PackType == PanelPackThumbnail.PackType.SHIP)
			{
				// The listener writes the index straight into revealedInfo.SelectedShip through
				// ref; if no listener writes, it stays -1.
				Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref optionID, ref revealedInfo.SelectedShip);
			}
			else
			{
				Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref optionID, ref revealedInfo.SelectedWeapon);
			}
			
			Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref m_Identifier, ref revealedInfo);
		}
	}
	
	private void PlayWiggleAnimation(bool doPlay)
	{
		// The clip is stored under this fixed name, so each Animation holds at most one wiggle,
		// and stopping it removes it by the same name.
		string wiggleAnimName = "WiggleAnimation";
		if(null == m_WiggleAnimation)
			return;
		
		Animation thisAnim = gameObject.GetComponent<Animation>();
		if(null != thisAnim)
		{
			if(doPlay)
			{
				thisAnim.AddClip(m_WiggleAnimation, wiggleAnimName);
				thisAnim.Play(wiggleAnimName);
				// Multiplies the state's speed by m_WiggleAnimSpeed, and the random normalizedTime
				// below starts each slot at a different phase.
				thisAnim[wiggleAnimName].normalizedSpeed *= m_WiggleAnimSpeed;
				thisAnim[wiggleAnimName].normalizedTime = UnityEngine.Random.value;
			}
			else
			{
				// Removing the clip lets the next Init add it again cleanly.
				thisAnim.Stop(wiggleAnimName);
				thisAnim.RemoveClip(wiggleAnimName);
			}
		}
	}
	
	private void OnInitRandomPackItem(ref string identifier, ref int optionID, ref int parentOptionID, ref bool success)
	{
		if(identifier == m_Identifier)
		{
			// Only the matching slot writes success; for every other slot the broadcaster's value
			// is left unchanged.
			success = Init(optionID, parentOptionID);
		}
	}
	
	private void OnClearRandomPackItem(ref string identifier, ref PanelPackThumbnail.PackType type)
	{
		// && binds tighter than ||, so this clears on an exact identifier match, or on "all" when
		// the type matches. For example, ("all", WEAPON) clears only weapon slots.
		if(identifier == m_Identifier || identifier == "all" && type == m_PackType)
		{
			ClearItemDisplay();
		}
	}
}
