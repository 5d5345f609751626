using UnityEngine;
using System.Collections;
using QuavaVo.Localization;
using static QuavaVoAPIModels;

public class PanelNewsPage : PanelUtility
{
	public WebUIImage m_MainImage; 					//loads an image from an url
	
	//optional text components 
	public SpriteText m_NewsText;					//shows the full news text
	public SpriteText m_NewsTitle; 					//shows the news title	
	public SpriteText m_NewsSummary;				//shows the news summary	
	public UIListItemContainer m_NewsTextContainer; //used to figure out the exact size of the news text UI for morphing purposes
	
	public UIButton m_ExpandButton; 				//expands the summary panels into full panels if present
    public UIButton m_CloseButton; 					//closes the expanded article
	public UIButton m_MainButton; 					//when expanded for an OPS - shows it - if expanded with link - goes to the link
	public UIButton m_BuyButtonIap; 				//hooked up to the main options dialog 
	public UIButton m_BuyButtonIgc; 				//hooked up to the main options dialog 
	public UIButton m_BuyButtonPc; 					//hooked up to the main options dialog 
	
	public PanelNewsPage m_ExpandedPage; 			//this container is for the expanded news panel - if it's not here there's no expanded - if it is - clicking on the main image / news / summary text will activate the view
	
	protected QuavaVoAPIModels.NewsItem m_NewsItem;			 
	protected QuavaVoAPIModels.NewsItem m_PendingItem; 			
	protected int m_ExtraOptionID = -1; 									//if this is > 0 - the objects is an option - if true do the buy stuff 
	protected string m_ExtraUrl = string.Empty; 							//if this is set - it's a url - and the image is a link instead of a sprite	
	protected QuavaVoAPIModels.Option m_ExtraOption;						//the actual option if needed
	protected bool m_NewsDisplayed;
	
	public override void Awake() {
		base.Awake();
		// The expand button is wired only when there is an expanded page to show.
		if (null != m_ExpandButton &&  null != m_ExpandedPage) {
			m_ExpandButton.scriptWithMethodToInvoke = this;
			m_ExpandButton.methodToInvoke = "OnExpand";
		}
		if (null != m_CloseButton) {
			m_CloseButton.scriptWithMethodToInvoke = this;
			m_CloseButton.methodToInvoke = "OnClose";
		}		
		if (null != m_MainButton) {
			m_MainButton.scriptWithMethodToInvoke = this;
			m_MainButton.methodToInvoke = "OnMainButton";
		}	
		
		if (null != m_BuyButtonIap) {
			m_BuyButtonIap.scriptWithMethodToInvoke = this;
			m_BuyButtonIap.methodToInvoke = "OnBuyIap";
		}
		if (null != m_BuyButtonIgc) {
			m_BuyButtonIgc.scriptWithMethodToInvoke = this;
			m_BuyButtonIgc.methodToInvoke = "OnBuyIgc";
		}
		if (null != m_BuyButtonPc) {
			m_BuyButtonPc.scriptWithMethodToInvoke = this;
			m_BuyButtonPc.methodToInvoke = "OnBuyPc";
		}
	}
	
	public override void Start() {
		base.Start(); //this initializes it if it's not already to center 			
		DisplayNews();
	}

	public override void OnBringInStart (EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
		DisplayNews(); //just in case the news changed
	}
	
	public override void OnDismissEnd (EZTransition EZTFinished)
	{
		base.OnDismissEnd(EZTFinished);
		//if this is set we were told to transition to a different article than we're on - so bring it in again with the new data
		if (m_PendingItem != null) {
			// ProcessNews clears m_PendingItem and brings the panel back in, and the bring-in then
			// calls DisplayNews with the new item.
			ProcessNews(m_PendingItem, true);
		}
	}
	
	public void HideButtons() {
		if (null != m_BuyButtonIap) {
			Utilities.HideParentAndChildrenButtonsSpritesAndText(m_BuyButtonIap.gameObject);
		}
		if (null != m_BuyButtonIgc) {
			Utilities.HideParentAndChildrenButtonsSpritesAndText(m_BuyButtonIgc.gameObject);
		}
		if (null != m_BuyButtonPc) {
			Utilities.HideParentAndChildrenButtonsSpritesAndText(m_BuyButtonPc.gameObject);
		}
	}
	
	//hides all the ui stuff 
	public void HideAll () {
		HideButtons();
		if (null != m_MainImage) {
			m_MainImage.Hide();
		}		
		if (null != m_NewsTitle) {
			m_NewsTitle.Text = string.Empty;
		}
		if (null != m_NewsSummary) {
			m_NewsSummary.Text = string.Empty;
		}		
		if (null != m_NewsText) {
			m_NewsText.Text = string.Empty;
		}	
	}	
	
	public void ProcessNews(QuavaVoAPIModels.NewsItem news, bool bringIn = false) {
		// Clearing the flag is what lets the next DisplayNews call fill the UI again.
		m_NewsDisplayed = false; //have to re-display it
		if (null == news) {
			m_NewsItem = null;
			HideAll();
		} else {
			m_NewsItem = news;
			// Clearing it here stops OnDismissEnd from replaying an item that has already been
			// applied.
			m_PendingItem = null; //clear out any currently pending
			//snap in the new pic and toggle visibility if we're bringing it in
			if (bringIn) { 
				BringIn();
			}
		}
	}
			
	public void CycleTo(QuavaVoAPIModels.NewsItem news) {
		//this is called after the panel is already displayed - we don't want to change it half way through the animation so queue it up and trigger a bring in/out transition
		m_PendingItem = news;
		if (m_IsVisible) { 
			Dismiss();
		} else {
			ProcessNews(m_PendingItem, true); 
		}
	}	
	
	//once it's on-screen - we can show all that stuff 
	public void DisplayNews() {	
		// Runs only once per ProcessNews call, so the repeated calls from Start and OnBringInStart
		// do no extra work.
		if (m_NewsDisplayed == true) { return; } 
		
		m_NewsDisplayed = true; 
		if (m_NewsItem == null) {
			HideAll();
			return;
		}
		
		if (null != m_NewsTitle) {
			m_NewsTitle.Text = m_NewsItem.Subject;
		}
		
		if (null != m_NewsSummary) {
			m_NewsSummary.Text = m_NewsItem.Summary;
		}		
		
		if (null != m_NewsText) {
			string converted = Utilities.ConvertHtmlForSpriteText(m_NewsItem.Body);
			
			m_NewsText.Text = converted;
			if (null != m_NewsTextContainer) {
				// Recomputes the container size after the body text changes, so the list sees the
				// new height.
				m_NewsTextContainer.FindOuterEdges();
			}
			
			Utilities.ScanChildrenUpward(m_NewsText.transform);
			
			//scroll to the top of the list - using scroll positions other than 0 had buggy behavior - fix it 
			UIScrollList[] scrollLists = GetComponentsInChildren<UIScrollList>(true);
			foreach (UIScrollList l in scrollLists) {
				// Each new body starts scrolled to the top, and items are repositioned to suit the
				// new text size.
				l.ScrollPosition = 0f;
				l.PositionItems();
			}
		}
		
		if (null != m_MainImage && !string.IsNullOrEmpty(m_NewsItem.Image)) {
			m_MainImage.Hide(false);
			m_MainImage.LoadImage(m_NewsItem.Image);
		}	
		
		// The previous article's buttons, option and URL are cleared before the new Extra value is
		// parsed, so none of them carry over.
		HideButtons();
		m_ExtraOptionID = -1; 
		m_ExtraOption = null;
		m_ExtraUrl = string.Empty;
		if (!string.IsNullOrEmpty(m_NewsItem.Extra)) {
			// Any Extra containing "http" is treated as a link. Anything else must parse as an
			// integer, and only a positive ID fetches an option. A failed parse leaves the ID at
			// 0, so the buy actions stay inert.
			if (m_NewsItem.Extra.Contains("http")) {
				m_ExtraUrl = m_NewsItem.Extra;
			} else if (int.TryParse(m_NewsItem.Extra, out m_ExtraOptionID)) {
				if (m_ExtraOptionID > 0) {
					StartCoroutine(ProcessOptionID());
				}
			}
		}
	}
	
	//request the option for m_ExtraOptionID and set up the buy buttons
	System.Collections.IEnumerator ProcessOptionID () {
		m_ExtraOption = null;
		// Polls every frame until the option is available. It stops early if the ID has been reset
		// to 0 or below in the meantime.
		while (!EndGamesAPIUtilities.GetOption(m_ExtraOptionID, out m_ExtraOption, Locale.xx)) {
			yield return null;
			if (m_ExtraOptionID <= 0) { yield break; } //if the request still hasn't processed - give it the edge case that the user already navigated	away
		}
		
		//set up the UI
		if (null != m_BuyButtonIgc) {
			// Each buy button's visibility follows whether its cost is zero, and the price text is
			// set either way.
			Utilities.HideParentAndChildrenButtonsSpritesAndText(m_BuyButtonIgc.gameObject, m_ExtraOption.IgcCost == 0);
			SpriteText price = m_BuyButtonIgc.GetComponentInChildren<SpriteText>();
			// N0 groups thousands with no decimals; for example, 1500 becomes "1,500" in an
			// English culture.
			if (null != price) { price.Text = m_ExtraOption.IgcCost.ToString("N0"); }
		}
		if (null != m_BuyButtonPc) {
			Utilities.HideParentAndChildrenButtonsSpritesAndText(m_BuyButtonPc.gameObject, m_ExtraOption.PcCost == 0);
			SpriteText price = m_BuyButtonPc.GetComponentInChildren<SpriteText>();
			// The sale price replaces the regular PC cost while the option is on sale.
			if (null != price) { price.Text = (m_ExtraOption.IsOnSale ? m_ExtraOption.PcSaleCost : m_ExtraOption.PcCost).ToString("N0"); }
		}
		if (null != m_BuyButtonIap) {
			Utilities.HideParentAndChildrenButtonsSpritesAndText(m_BuyButtonIap.gameObject, m_ExtraOption.IapCost == 0);
			SpriteText price = m_BuyButtonIap.GetComponentInChildren<SpriteText>();
			if (null != price) { price.Text = LocalizationManager.GetLocalizedPrice(m_ExtraOption.IapCost); }
		}
	}
	
	void OnExpand () {
		if (null != m_ExpandedPage) {
			m_ExpandedPage.ProcessNews(m_NewsItem);
			m_ExpandedPage.BringIn();
		}
	}
	
	void OnClose () {
		Dismiss();
	}
	
	public bool IsExpanded() {
		if (null != m_ExpandedPage && m_ExpandedPage.m_IsVisible) {
			return true;
		}
		return false;
	}
	
	void OnMainButton () {
		//if we're over an option 
		if (!string.IsNullOrEmpty(m_ExtraUrl)) {
			DoURL(m_ExtraUrl);
		} else if (null != m_ExtraOption) {
			if (m_ExtraOption.Type == "ship" || m_ExtraOption.Type == "weapon") {
				Messenger<int>.BroadcastToAllListeners("OpenWebDetails", ref m_ExtraOptionID);
			} else {
				//buy the first button that is available...
				if (null != m_BuyButtonIgc && !m_BuyButtonIgc.IsHidden()) {
					OnBuyIgc();
				} else if (null != m_BuyButtonPc && !m_BuyButtonPc.IsHidden()) {
					OnBuyPc();
				} else if (null != m_BuyButtonIap && !m_BuyButtonIap.IsHidden()) {
					OnBuyIap();
				}
			}
		}
	}
	
	void OnBuyIap () {
		// A purchase is requested only for a positive option ID.
		if (m_ExtraOptionID>0) {
			PurchaseDialogListener.Currency curr = PurchaseDialogListener.Currency.IAP;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref m_ExtraOptionID, ref curr);
		}
	}
	
	void OnBuyIgc () {
		if (m_ExtraOptionID>0) {
			PurchaseDialogListener.Currency curr = PurchaseDialogListener.Currency.IGC;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref m_ExtraOptionID, ref curr);
		}
	}
	
	void OnBuyPc () {
		if (m_ExtraOptionID>0) {
			PurchaseDialogListener.Currency curr = PurchaseDialogListener.Currency.PC;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref m_ExtraOptionID, ref curr);
		}
	}
	
	protected void DoURL (string URL) {
			// With no connection, nothing is opened and no message is shown.
			if (PlatformExtraInfo.IsInternetReachable ()) {
				Application.OpenURL( URL );
			}
	}
	
}
