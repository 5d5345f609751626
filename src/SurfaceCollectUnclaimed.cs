using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using LibQuavaVo.Localization;

/// <summary>
/// Claim panel for pending rank-ups. Each match ID costs one unit of option 128, which the code
/// counts as war marks. If the player is short, it buys war marks with dragon bucks, and buys
/// dragon bucks by IAP first when those are short too.
/// </summary>
public class SurfaceCollectUnclaimed : MonoBehaviour
{
	public SpriteText m_nextRankValueText;
	public SurfaceCollectUnclaimedState[] m_states;
	public SpriteText m_xpToGainText;
	public SpriteText m_igcToGainText;
		
	public enum ElevelUpState
	{
		WAITINGFORDRAGONBUCKS,
		WAITINGFORWARMARKS
	};

	// Private data
	private bool m_needConfirmDragonBucks = false;
	private bool m_needConfirmWarMarks = false;

	private List<long>	m_matchIDsForLeveling = new List<long>();
	private int 		m_nextRank = -1;
	private double 		m_iapNeeded = 0;
	private int 		m_warMarksNeeded = 0;
	private int 		m_warMarksToGain = 0;
	private double 		m_pcNeeded = 0;
	private double		m_pcToGain = 0;
	private int 		m_xpToGain = 0;
	private int			m_igcToGain = 0;
	private double 		m_dragonBucksOwned = 0;
	private double		m_dragonBuckBeforePurchase = 0;
	private int 		m_warMarksOwned = 0;
	
	private QuavaVoAPIModels.Option 	m_warMarkOptionNeeded;
	private QuavaVoAPIModels.Option	m_dragonBuckOptionNeeded = null;
	
	#region handle messages
	public void OnEnable()
	{
		Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener( gameObject, "DrameLor:PurchaseResponse", OnMadePurchase );
		Messenger<List<long>, QuavaVoAPIModels.UserRecord, int, int>.AddListener( gameObject, "ShowRankUpInfo", OnInformUserOfPotentialRankUp );
		Messenger.AddListener(gameObject, "PCBalanceChanged", OnDragonBucksChanged);
	}

	public void OnDisable()
	{
		Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener( gameObject, "DrameLor:PurchaseResponse", OnMadePurchase );
		Messenger<List<long>, QuavaVoAPIModels.UserRecord, int, int>.RemoveListener( gameObject, "ShowRankUpInfo", OnInformUserOfPotentialRankUp );
		Messenger.RemoveListener(gameObject, "PCBalanceChanged", OnDragonBucksChanged);
	}
	#endregion
	
	#region message handlers
	private void OnCollectUnclaimedButtonPressed()
	{
		SurfaceCollectUnclaimed collectPanel = GetComponent<SurfaceCollectUnclaimed>();
		if( collectPanel )
		{
			int numWarMarksOwned = EndGamesAPIUtilities.GetOptionCount( 128 );
			// m_warMarksNeeded equals the number of match IDs, so one war mark is spent per match.
			if( (numWarMarksOwned >= m_warMarksNeeded) )  	// If you have enough war marks then do the level up reqs
			{
				StartCoroutine( SendMatchFinishRequest() );
			}
			else if( numWarMarksOwned < m_warMarksOwned)
			{
				return;
			}
			else if( m_dragonBucksOwned >= m_warMarkOptionNeeded.PcCost )	// If you have enough dragon bucks BUY WAR MARKS
			{
				int opID = m_warMarkOptionNeeded.OptionID;
				int optionParentID = m_warMarkOptionNeeded.ParentOptionID;
				EndGamesAPI.CurrencyType type = EndGamesAPI.CurrencyType.PC;
				Messenger<int, int, EndGamesAPI.CurrencyType>.BroadcastToAllListeners("DrameLor:PurchaseOption", ref opID, ref optionParentID, ref type);
				// OnMadePurchase starts the match finish requests only while this flag is set.
				m_needConfirmWarMarks = true;
			}
			else	// Do not have enough dragon bucks, can't buy any war marks
			{
				// Set before the prompt so that OnDragonBucksChanged buys the war marks once the
				// balance rises.
				m_needConfirmDragonBucks = true;
				JavaScriptCommunicator.PromptIapPurchase(m_dragonBuckOptionNeeded.OptionID);
			}
		}
		
		// Every branch except the early return closes the panel and shows the wait message.
		OnCloseButtonPressed();
		
		MonoBehaviour sender = this;
		string keyName = string.Empty;
		string messageEntered = string.Empty;
		string dialogType = "MessageBox_YesNo";
		string okWords = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
		string messageString = LocalizationManager.Translate("Purchasing_Rankupwindowwillappearwhen");
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref dialogType, ref sender, ref keyName, ref messageEntered, ref messageString, ref okWords );
	}
	
	private void OnCloseButtonPressed()
	{
		UIPanel panel = GetComponent<UIPanel>();
		
		if( panel )
		{
			panel.Dismiss();
		}
	}

	/// <summary>
	/// Activates the first state whose three cost flags all match. Every other state is
	/// deactivated, and if none match, all stay hidden.
	/// </summary>
	private void ShowState() 
	{
		// Are we showing the IAP or not?
		bool showIAP = m_iapNeeded > 0;
		// True when the IAP does not cover the PC cost. With 50 needed and no IAP (0 to gain) it
		// is true; with an IAP giving 100 it is false.
		bool showPC = m_pcNeeded > m_pcToGain;
		bool showWarMarks = m_warMarksNeeded > m_warMarksToGain;

		int stateToShow = -1;
		for (int i = 0; i < m_states.Length; ++i)
		{
			if (m_states[i].m_CostsIAP == showIAP && m_states[i].m_CostsPC == showPC && m_states[i].m_CostsWarMarks == showWarMarks)
			{
				stateToShow = i;
				break;
			}
		}
		
		// Show the one we want
		for (int i = 0; i < m_states.Length; ++i)
		{
			m_states[i].gameObject.SetActive(i == stateToShow);
		}

		if (stateToShow >= 0)
		{
			SurfaceCollectUnclaimedState activeState = m_states[stateToShow];
			
			// Figure out the price and set it
			Utilities.UpdateTextOnParentAndChildren(activeState.m_TextIAP, LocalizationManager.GetLocalizedPrice(m_iapNeeded), false);

			//  Numbers
			Utilities.UpdateTextOnParentAndChildren(activeState.m_TextPC, 
				Mathf.Abs((int) m_pcToGain - (int) m_pcNeeded).ToString(),
				false);
			// Shows the absolute difference. Needing 3 with 0 to gain shows "3".
			Utilities.UpdateTextOnParentAndChildren(activeState.m_TextWarMarks, 
				Mathf.Abs(m_warMarksToGain - m_warMarksNeeded).ToString(), 
				false);
		}
	}
	
	// We need to start buying things and doing things and such
	private void OnInformUserOfPotentialRankUp( ref List<long> matchIDs, ref QuavaVoAPIModels.UserRecord currentUserRecord, ref int potentialXP, ref int potentialIGC )
	{
		// Do nothing
		if( null == currentUserRecord )
			return;
	
		// Set up pruchasing and data
		{
			// Every cost is reset first so that a smaller offer does not keep values from an
			// earlier one.
			m_iapNeeded = 0;
			m_pcNeeded = 0;
			m_pcToGain = 0;
			m_warMarksNeeded = matchIDs.Count;
			m_warMarksToGain = 0;
			
			m_matchIDsForLeveling = matchIDs;
			m_nextRank = currentUserRecord.Lvl + 1;
			m_xpToGain = potentialXP;
			m_igcToGain = potentialIGC;

			// The balance before any purchase is kept so OnDragonBucksChanged can tell whether an
			// IAP has landed.
			m_dragonBuckBeforePurchase = m_dragonBucksOwned = currentUserRecord.PcBalance;
			m_warMarkOptionNeeded = null;
			m_dragonBuckOptionNeeded = null;
			m_warMarksOwned = EndGamesAPIUtilities.GetOptionCount( 128 );
			if (m_warMarksOwned < m_warMarksNeeded)
			{
				// Try to get the option for the number of war marks we need
				int warMarksToBuy = m_warMarksNeeded - m_warMarksOwned;
				m_warMarkOptionNeeded = Utilities.GetWarMarkOptionsForRequiredNumber(warMarksToBuy);
				m_warMarksToGain = Utilities.GetWarMarksInOption(m_warMarkOptionNeeded);

				// Set up the price of what we'd need to owe it
				m_pcNeeded = m_warMarkOptionNeeded.PcCost;
				
				// Get price amount if we don't have enough dragon bucks
				if (m_dragonBucksOwned < m_pcNeeded)
				{
					double dollarbuckouts = m_pcNeeded - m_dragonBucksOwned;
					// The cast truncates. Needing 50 while owning 20.5 asks for an option covering
					// 29.
					m_dragonBuckOptionNeeded = Utilities.GetDragonbucksOptionsForRequiredNumber((int) dollarbuckouts);
					if (m_dragonBuckOptionNeeded == null)
					{
						// Backup in case we don't have this option
						Debug.LogError("Unable to get dragon bucks option for SurfaceCollectUnclaimed!");
						// Returns before ShowState and BringIn, so the panel is not shown for this
						// offer.
						return;
					}
					
					m_pcToGain = m_dragonBuckOptionNeeded.PcReward;
					m_iapNeeded = m_dragonBuckOptionNeeded.IapCost;
				}
			}
			
			ShowState();
			
			// Update values that are the same for all
			if( null != m_nextRankValueText )
			{
				string nextRankString = m_nextRank.ToString();
				// Text is assigned only when it differs.
				if( m_nextRankValueText.Text != nextRankString )
					m_nextRankValueText.Text = nextRankString;
			}
			
			if( null != m_xpToGainText )
			{
				string xpString = m_xpToGain.ToString();
				if( m_xpToGainText.Text != xpString )
					m_xpToGainText.Text = xpString;
			}
			
			if( null != m_igcToGainText )
			{
				string igcString = m_igcToGain.ToString();
				if( m_igcToGainText.Text != igcString )
					m_igcToGainText.Text = igcString;
			}
			
			// Bring it in
			UIPanel panel = GetComponent<UIPanel>();
			if( null != panel )
			{
				panel.BringIn();
			}
		}
	}
	
	/// <summary>
	/// This is used for buying the level up items
	/// </summary>
	/// <returns>The match finish request.</returns>
	private IEnumerator SendMatchFinishRequest()
	{
		// One finish request per match, one second apart. The list is the one whose Count set
		// m_warMarksNeeded, so the index stays in range.
		for( int i = 0; i < m_warMarksNeeded; ++i )
		{
			int rewardOptionID = 128;
			long matchIDToRequest = m_matchIDsForLeveling[i];
			
			Messenger<long, int>.BroadcastToAllListeners( "DrameLor:RequestOnlineMatchFinish", ref matchIDToRequest, ref rewardOptionID );
			
			yield return new WaitForSeconds( 1f );
		}
	}
	
	// Check if we made the proper buying process to make the call
	private void OnMadePurchase( ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result )
	{
		// Any successful purchase triggers a recount, whatever its option ID. The flag stays set
		// until the count suffices, so a later success retries.
		if( EndGamesAPI.PurchaseResponse.SUCCESS == response )
		{
			if( m_needConfirmWarMarks )
			{
				int finalWarMarkCount = EndGamesAPIUtilities.GetOptionCount( 128 );
				if(  finalWarMarkCount >= m_warMarksNeeded )
				{
					m_needConfirmWarMarks = false;
					StartCoroutine( SendMatchFinishRequest() );
				}
				else
				{
					Debug.Log("numWarMarksOwned is still not enough after buying them" );
				}
			}
		}
		else if(EndGamesAPI.PurchaseResponse.FAILED == response)
		{
			// Only FAILED clears the pending flags; other responses leave them as they are.
			m_needConfirmWarMarks = false;
			m_needConfirmDragonBucks = false;
		}
	}

	/// <summary>
	/// This callback runs when the amount of dragon bucks changes.
	/// We use this to check after the web purchase has gone through if we can now
	/// buy the needed war marks.
	/// </summary>
	private void OnDragonBucksChanged()
	{
		// Need a new user record
		QuavaVoAPIModels.UserRecord record = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref record);
		
		// A balance above the pre-purchase snapshot means the IAP went through, so the war marks
		// are bought with PC now.
		if (m_dragonBuckBeforePurchase < record.PcBalance && m_needConfirmDragonBucks)
		{
			m_needConfirmDragonBucks = false;
			
			// Buy the option
			int opID = m_warMarkOptionNeeded.OptionID;
			int optionParentID = m_warMarkOptionNeeded.ParentOptionID;
			EndGamesAPI.CurrencyType type = EndGamesAPI.CurrencyType.PC;
			Messenger<int, int, EndGamesAPI.CurrencyType>.BroadcastToAllListeners("DrameLor:PurchaseOption", ref opID, ref optionParentID, ref type);
			m_needConfirmWarMarks = true;
		}
		else if(m_dragonBuckBeforePurchase == record.PcBalance)
		{
			// Dismiss the prompt
			string key = "MessageBox_YesNo";
			Messenger<string>.BroadcastToAllListeners("DismissMessageBox", ref key);
		}
	}
	#endregion
}
