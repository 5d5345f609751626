/*
 * Builds a grid of boost thumbnails under this object from boost data that other components supply
 * through messages, placing boosts the user owns first and unowned ones after. ProcessList does
 * the build and then sets m_ListLoaded so it does not run again; the user-info, purchase and
 * option-update handlers clear that flag and call it to force a rebuild. The build also fills
 * m_OwnedBoosts, which AutoSelectBoost samples when a DoAutoSelectBoost message arrives. Listeners
 * are added and removed with enable and disable, except in the editor when not playing.
 */
using UnityEngine;
using System.Collections.Generic;

public class BoostThumbnailContainer : UIListItemContainer
{
	public Vector3 m_ThumbnailOffset;
	public Vector2 m_ThumbnailSpacing;
	public int m_ThumbnailsPerRow;
	public UIScrollList m_ScrollList;
	public bool m_PopulateDynamically;

	public PanelBoostThumbnail m_ThumbnailPrefab;

	public bool m_Running = true;

	protected bool m_IsEnabled;
	/// <summary>
	/// True once a build has finished; ProcessList returns early while it is set, so anything that
	/// wants a rebuild must clear it first.
	/// </summary>
	protected bool m_ListLoaded;

	/// <summary>
	/// Holds one boost index per owned copy, so a boost owned three times appears three times,
	/// which weights the random pick in AutoSelectBoost by the owned count.
	/// </summary>
	protected List<int> m_OwnedBoosts = new List<int>();


	public override void OnEnable()
	{
		base.OnEnable();

		if ( Application.isEditor == false || Application.isPlaying == true )
		{
			// m_IsEnabled keeps the five listeners from being added twice if OnEnable runs again
			// before OnDisable.
			if ( m_IsEnabled == false )
			{
				m_IsEnabled = true;

				Messenger.AddListener( this.gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfoComplete );
				Messenger.AddListener( this.gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfoComplete );
				Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener( this.gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse );
				Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener( this.gameObject, "DrameLor:UserOptionsUpdated", OnOptionUpdate );
				Messenger.AddListener( this.gameObject, "DoAutoSelectBoost", OnDoAutoSelectBoost );
			}
		}
	}


	public override void OnDisable()
	{
		base.OnDisable();

		if ( Application.isEditor == false || Application.isPlaying == true )
		{
			if ( m_IsEnabled == true )
			{
				m_IsEnabled = false;
	
				Messenger.RemoveListener( this.gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfoComplete );
				Messenger.RemoveListener( this.gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfoComplete );
				Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener( this.gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse );
				Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener( this.gameObject, "DrameLor:UserOptionsUpdated", OnOptionUpdate );
				Messenger.RemoveListener( this.gameObject, "DoAutoSelectBoost", OnDoAutoSelectBoost );
			}
		}
	}


	public override void Start()
	{
		base.Start();


		bool isLoggedIn = true;
		// A refresh is requested before the first build; if the user is not loaded yet,
		// ProcessList below returns early and the build happens later through
		// OnLoadUserInfoComplete.
		Messenger<bool>.BroadcastToAllListeners( "DrameLor:Refresh", ref isLoggedIn );


		ProcessList();
	}


	protected void OnLoadUserInfoComplete()
	{
		m_ListLoaded = false;
		ProcessList();
	}


	protected void OnPurchaseResponse( ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result )
	{
		m_ListLoaded = false;
		ProcessList();
	}


	private void OnOptionUpdate( ref QuavaVoAPIModels.UserOptionUpdateList optionList )
	{
		m_ListLoaded = false;
		ProcessList();
	}


	private void OnDoAutoSelectBoost()
	{
		AutoSelectBoost( m_OwnedBoosts );
	}


	protected void ProcessList()
	{
		if ( m_ThumbnailPrefab == null || m_ListLoaded == true )
		{
			return;
		}

		bool isLoggedIn = false;
		// A listener reports through the ref whether the user is loaded; with no answer it stays
		// false, nothing is built and the existing thumbnails are left in place.
		Messenger<bool>.BroadcastToAllListeners( "DrameLor:IsUserLoaded", ref isLoggedIn );

		if ( isLoggedIn == false )
		{
			return;
		}


		// Old thumbnails are removed only after both guards have passed.
		ClearScrollList();

		int boostCount = 0;
		// If no listener answers, the count stays 0, so the list ends up empty yet is still marked
		// loaded.
		Messenger<int>.BroadcastToAllListeners( "GetBoostCount", ref boostCount );

		int rowCount = 0;
		int columnCount = 0;

		Vector3 thumbnailOffset = transform.position + m_ThumbnailOffset;

		List<int> indexUnownedList = new List<int>();

		m_OwnedBoosts.Clear();

		for ( int index = 0; index < boostCount; ++index )
		{
			BoostListUI.SBoostInfo boostInfo = null;
			Messenger<int, BoostListUI.SBoostInfo>.BroadcastToAllListeners( "GetBoostInfoFromIndex", ref index, ref boostInfo );

			if ( boostInfo == null )
			{
				continue;
			}

			int numOwned = EndGamesAPIUtilities.GetOptionCount( boostInfo.optionID );

			if ( numOwned > 0 )
			{
				// Position is column times spacing.x and row times spacing.y from the offset; with
				// three per row, the fifth thumbnail has column 1 and row 1, so it sits at offset
				// + (spacing.x, spacing.y, 0).
				Vector3 thumbnailPos = thumbnailOffset + new Vector3( columnCount * m_ThumbnailSpacing.x, rowCount * m_ThumbnailSpacing.y, 0.0f );

				GameObject panelControl = Instantiate( m_ThumbnailPrefab.gameObject, thumbnailPos, Quaternion.identity ) as GameObject;
				panelControl.transform.parent = this.transform;

				PanelBoostThumbnail panelBoostThumbnail = panelControl.GetComponent<PanelBoostThumbnail>();

				if ( panelBoostThumbnail != null )
				{
					panelBoostThumbnail.boostIndex = index;
					panelBoostThumbnail.textSelectedSlotNumber.Text = "x" + numOwned.ToString();
					panelBoostThumbnail.numOwned = numOwned;

					if ( panelBoostThumbnail.m_BoostDescriptionText != null )
					{
						panelBoostThumbnail.m_BoostDescriptionText.Text = "[#ffffff]" + boostInfo.option.Name + "\n[#be814a]" + boostInfo.option.Description;
					}

					if ( panelBoostThumbnail.m_BuyCostText != null )
					{
						panelBoostThumbnail.SetPCCost( (int)boostInfo.option.PcCost );
					}
				}

				for ( int count = 0; count < numOwned; ++count )
				{
					m_OwnedBoosts.Add( index );
				}

				// Wraps to a new row after m_ThumbnailsPerRow columns; the counters carry over
				// into the second loop, so unowned thumbnails continue the same grid.
				if ( ++columnCount >= m_ThumbnailsPerRow )
				{
					columnCount = 0;
					++rowCount;
				}
			}
			else
			{
				// Unowned indices are queued so they are laid out only after every owned one.
				indexUnownedList.Add( index );
			}
		}


		for ( int index = 0; index < indexUnownedList.Count; ++index )
		{
			int boostIndex = indexUnownedList[index];

			BoostListUI.SBoostInfo boostInfo = null;
			// Only the index was kept, so each queued boost is looked up again here.
			Messenger<int, BoostListUI.SBoostInfo>.BroadcastToAllListeners( "GetBoostInfoFromIndex", ref boostIndex, ref boostInfo );

			Vector3 thumbnailPos = thumbnailOffset + new Vector3( columnCount * m_ThumbnailSpacing.x, rowCount * m_ThumbnailSpacing.y, 0.0f );
			
			GameObject panelControl = Instantiate( m_ThumbnailPrefab.gameObject, thumbnailPos, Quaternion.identity ) as GameObject;
			panelControl.transform.parent = this.transform;
			
			PanelBoostThumbnail panelBoostThumbnail = panelControl.GetComponent<PanelBoostThumbnail>();
			
			if ( panelBoostThumbnail != null )
			{
				panelBoostThumbnail.boostIndex = boostIndex;
				// Unowned thumbnails show a zero count.
				panelBoostThumbnail.textSelectedSlotNumber.Text = "x0";
				panelBoostThumbnail.numOwned = 0;

				if ( panelBoostThumbnail.m_BuyCostText != null )
				{
					panelBoostThumbnail.SetPCCost( (int)boostInfo.option.PcCost );
				}

				if ( panelBoostThumbnail.m_BoostDescriptionText != null )
				{
					panelBoostThumbnail.m_BoostDescriptionText.Text = "[#ffffff]" + boostInfo.option.Name + "\n[#be814Aff]" + boostInfo.option.Description;
				}

				if ( ++columnCount >= m_ThumbnailsPerRow )
				{
					columnCount = 0;
					++rowCount;
				}
			}
		}

		Utilities.ScanChildrenUpward( this.transform );

		if ( null != m_ScrollList )
		{
			// The whole container is added as one item of the scroll list after all thumbnails are
			// parented to it.
			m_ScrollList.AddItem( this );
		}
 
		m_ListLoaded = true;
	}


	private void ClearScrollList()
	{
		// Old thumbnails are searched for under the scroll list when one is set, otherwise under
		// this object, including inactive ones.
		Component searchRoot = ( null != m_ScrollList ) ? (Component)m_ScrollList : this;
		PanelBoostThumbnail[] allPanelBoostThumbnails = searchRoot.GetComponentsInChildren<PanelBoostThumbnail>( true );
		foreach ( PanelBoostThumbnail thumbnail in allPanelBoostThumbnails )
		{
			// Destroy only takes effect at the end of the frame, so each thumbnail is detached
			// first to keep it out of the hierarchy the rebuild is about to fill.
			thumbnail.transform.parent = null;
			Destroy( thumbnail.gameObject );
		}

		if ( null != m_ScrollList )
		{
			m_ScrollList.ClearList( false );
		}
	}


	private void CancelBuildScrollList()
	{
	}


	/// <summary>
	/// Fills slots 0 and 1 with random entries drawn without replacement from the owned list,
	/// stopping early when it runs out; since the list holds copies, a boost owned twice can fill
	/// both slots. Example: from [2,2,5], if the first draw takes a 2 the second draws from [2,5].
	/// </summary>
	public void AutoSelectBoost( List<int> ownedBoosts )
	{
		// Works on a copy so the removals below leave m_OwnedBoosts intact.
		List<int> boostList = new List<int>( ownedBoosts );

		for ( int index = 0; index < 2; ++index )
		{
			if ( boostList.Count <= 0 )
			{
				return;
			}

			// The slot is set before the pick is announced.
			PanelBoostThumbnail.SetCurrentSlot( index );

			int randomIndex = UnityEngine.Random.Range( 0, boostList.Count );
			int boostIndex = boostList[randomIndex];

			boostList.RemoveAt( randomIndex );

			Messenger<int>.BroadcastToAllListeners( "AutoSelectedBoost", ref boostIndex );
		}
	}
}
