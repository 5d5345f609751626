using UnityEngine;
using System.Collections;
using static QuavaVoAPIModels;

public class PanelNews : PanelUtility
{
	public string m_NewsCategory = "unity_featured"; 							//Default News Category 
	public int m_ItemsToQuery = 3; 												//amount of items to query back from the api
	
	public PanelNewsPage[] m_Pages; 											//if the news pages are specified up front - use these ones instead of toggling rigth and left and the template	
	public PanelNewsPage m_PageTemplate; 										//the template to use for news pages - like the flipboard feature.
	public SpriteText m_PageNumber; 											// which page are we on? optional - controlled by the template if it exists
	public int m_AutoCycleSeconds = 0; 											//if m_pageTemplate is set - set this to 0 for manual cycling with left right - anything else to auto toggle the next one
	
	private QuavaVoAPIModels.NewsList m_News;									//the news list 
	private int m_CurrentIndex;													//which one of the new items are we looking at 	
	
	public override void Start() {
		base.Start(); //this initializes it if it's not already to center 
		StartCoroutine(RequestNewsWhenReady()); //go get the news
	}

	System.Collections.IEnumerator RequestNewsWhenReady()
	{
		// Polls once per frame until the API has a URL, so the news request is never broadcast
		// before the service is configured.
		while (EndGamesAPI.m_Url == null) 
		{
			yield return null;		
		}
		
		// Fixed pages ask for exactly one item per page; for example, four pages ask for four
		// items. With no fixed pages, m_ItemsToQuery items are requested.
		int? MaxNewsItemResults = m_Pages.Length == 0 ? m_ItemsToQuery : m_Pages.Length; 
		int? newsID = null;																		//don't try to find a single news story by ID
		int cacheLifetime = -1;																	//use the dear quavavo api config value
		QuavaVoAPIModels.ResponseDelegate callback = OnNewsLoaded;								//call back to this fn
		Messenger<string, int?, int?, int, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:GetNewsByCategory", ref m_NewsCategory, ref MaxNewsItemResults, ref newsID, ref cacheLifetime, ref callback);
	}
	
	void OnNewsLoaded(System.Object response)
	{
		if (response != null) {
			m_News = response as QuavaVoAPIModels.NewsList;
			if (m_News != null && m_News.success) {
				if (m_Pages.Length > 0) {
					//load the pages up 
					for (int i = 0; i < m_Pages.Length; i++) {
						// Pages beyond the number of returned items get null, which blanks them
						// out.
						m_Pages[i].ProcessNews(i >= m_News.NewsItems.Count ? null : m_News.NewsItems[i]);
						//do the first one if the panel is already visible and the first page exists
						if (i == 0 && m_IsVisible) {
							m_Pages[i].DisplayNews();
						}
					}
				} else {				
					if (null != m_PageTemplate) {
						GoTo(0); 
					}
				}				
			}		
		}
		
		// Sent on every response, including a null or failed one, so listeners are never left
		// waiting.
		Messenger.BroadcastToAllListeners("NewsPanelLoaded");
	}
	
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
		if (m_Pages.Length > 0) {
			m_Pages[0].DisplayNews();
		} else {
			if (null != m_PageTemplate) {
				GoTo(0); 
			}			
		}		
	}
	
	public void Next() { 
		if (null == m_PageTemplate || m_News == null) { return; }
		int next = m_CurrentIndex + 1; 		
		// Wraps from the last item back to the first. Previous wraps the other way.
		if (next >= m_News.NewsItems.Count) { next = 0; }
		GoTo(next); 
	}
	public void Previous() { 
		if (null == m_PageTemplate || m_News == null) { return; }
		int next = m_CurrentIndex - 1; 
		if (next < 0) { next = m_News.NewsItems.Count - 1; }
		GoTo(next); 
	}
	public void GoTo(int index) { 
		if (null == m_PageTemplate || m_News == null || m_News.NewsItems.Count == 0) { return; }
		if (index < 0 || index >= m_News.NewsItems.Count) { index = 0; }
		// Clears any pending auto-cycle so that only one Next timer is ever queued.
		CancelInvoke("Next");
		//don't change the news if it's expanded 
		if (!m_PageTemplate.IsExpanded()) {
			m_CurrentIndex = index; 
			m_PageTemplate.CycleTo(m_News.NewsItems[m_CurrentIndex]);
			if (null != m_PageNumber) {
				// One-based display; for example, index 0 of 3 items shows "1/3".
				m_PageNumber.Text = string.Format("{0}/{1}",m_CurrentIndex+1,m_News.NewsItems.Count); 
			}
		}
		if (m_AutoCycleSeconds > 0) { Invoke("Next", m_AutoCycleSeconds); }
	}
}
