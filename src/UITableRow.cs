using UnityEngine;
using QuavaVo.Localization;

/// <summary>
/// Table row GUI element.  Represents one row in a tablulated data display.
/// The order of the UITableCell children is defined by the Enum DataColumns.
/// The display order parent of those child cells will determine the display
/// order at runtime..
/// </summary>
public class UITableRow : MonoBehaviour 
{	
	/// <summary>
	/// Enums below must match the children enum.  The list of children
	/// must display in the appropriate order both here and in the mesh
	/// renderer sorting order.  This determines the display order.
	/// </summary>
	public enum DataColumns
	{
		/// <summary>
		/// These values index the cell array. Each child cell's m_ColumnIndex must equal one of
		/// them, and the enum count must equal the number of child cells.
		/// </summary>
		Ship = 0,
		Level,
		Callsign,
		KillsPlayers,
		Deaths,
		KDRatio,
		Assists,
		Score,
		ATOMs,
		AsPilot,
		ReportButton,
		HonorButton,
		AddFriendButton,
	}
	
	/// <summary>
	/// The game type for this row.. common for all rows really.  The individual stats 
	/// will be filled based on this and the passed in PlayerNode.
	/// </summary>
	public GameMode.GameModeEnum m_GameTypeIndex = 0;
	
	private UITableCell[] m_Cells = null;
	
	private UIListItem myListItem = null;
	
	private PlayerNode m_Player = null;
	
	private bool m_IsMouseOver = false;
	
	
	/// <summary>
	/// Set once an honor request for this row's player comes back, and it keeps the honor button
	/// disabled. This class never clears it.
	/// </summary>
	private bool m_SentHonorRequest = false;

	#region Monobehavior Methods
	
	private void Awake()
	{
		myListItem = gameObject.GetComponent<UIListItem>();
		
		if (null != myListItem)
		{
			// Pointer events on the list item drive the hover tracking.
			myListItem.AddInputDelegate(OnMainButtonInputDelegate);
		}
	}
	
	private void OnEnable()
	{
		Messenger<long,long,int>.AddListener(gameObject, "DrameLor:RequestHonorPlayer", OnRequestHonorPlayer);
	}

	private void OnDisable()
	{
		Messenger<long,long,int>.RemoveListener(gameObject, "DrameLor:RequestHonorPlayer", OnRequestHonorPlayer);
		
		// Sends the exit message before the row goes away, so listeners do not keep a stale hover.
		if (m_IsMouseOver)
			MouseExited();
		
		// Cleared after MouseExited, so the exit broadcast still carries the player.
		m_Player = null;
	}
	
	#endregion
	
	#region Methods
	
	/// <summary>
	/// Indicates that the passed in PlayerNode object should be parsed to create
	/// the strings to fill this table cell row with.  The reference to the PlayerNode
	/// will drive the binding between this UI and the game AI models.
	/// </summary>
	/// <param name="PlayerToCopyFrom"></param>
	public virtual void SetData(PlayerNode PlayerToCopyFrom)
	{
		SetData(PlayerToCopyFrom, m_GameTypeIndex);	
	}
	
	/// <summary>
	/// Passes a PlayerNode reference to be bound to the game entity for display purposes
	/// as well as a GameTypeIndex to indicate if this is a DeathMatch, FlagCTF, FreeForAll, ...
	/// </summary>
	/// <param name="PlayerToCopyFrom"></param>
	/// <param name="GameTypeIndex"></param>
	public virtual void SetData(PlayerNode PlayerToCopyFrom, GameMode.GameModeEnum GameTypeIndex)
	{
		m_GameTypeIndex = GameTypeIndex;
		m_Player = PlayerToCopyFrom;
		
		if (null != PlayerToCopyFrom)
		{
			// The cell array is rebuilt on every call, picking up the current child cells.
			InitializeCellReferences();
			SetCellValues(PlayerToCopyFrom);
		}
		else
		{
			Debug.LogError("Passed in a null PlayerNode.");	
		}
	}
	
	/// <summary>
	/// Sets the data based solely off of the passed in strings.
	/// </summary>
	/// <param name="values"></param>
	public void SetData(string[] values)
	{		
		InitializeCellReferences();
	
		// Only the sizes are checked here. A mismatch is logged.
		if (values.Length != m_Cells.Length)
		{
			Debug.LogError("Mismatch in array sizes for cells and child components. Verify child cells correct in scene:" + values.Length.ToString() + ":" + m_Cells.Length.ToString());
		}
	}
	
	/// <summary>
	/// Initializes the array of cells for populating their values as needed.
	/// </summary>
	private void InitializeCellReferences()
	{
		// pull the number of entries for the datacolumn enum
		int enumSize = System.Enum.GetValues(typeof(DataColumns)).Length;
		// create the cell array to that size
		m_Cells = new UITableCell[enumSize];
		// get the component array of child cells
		UITableCell[] cells = GetComponentsInChildren<UITableCell>(true);
		// check the sizes and assume index by enum instead of index by child order
		if (cells.Length == m_Cells.Length)
		{
			foreach (UITableCell c in cells)
			{
				// Cells are stored by column index, not child order. An index outside the enum
				// range throws, and two cells with the same index leave another slot null.
				m_Cells[c.GetColumnIndex()] = c;
			}
		}
		else
		{
			// On a mismatch every slot stays null, so every cell is skipped when populating.
			Debug.LogError("Mismatch in array sizes for cells and child components. Update either Enum or children objects or both.");		
		}
	}
	
	/// <summary>
	/// Given a reference to a PlayerNode, this method pumps the values into the appropriate cells for
	/// display based on Enum defined above, DataColumns.
	/// </summary>
	/// <param name="PlayerToCopyFrom"></param>
	private void PopulateCellData(PlayerNode PlayerToCopyFrom)
	{
		//set background color based on the team.
		if ((null != myListItem) && (PlayerToCopyFrom.Metrics.Team != -1))
		{
			// The team colour replaces the row colour but keeps the existing alpha. Team -1 leaves
			// the colour unchanged.
			float oldAlpha = myListItem.Color.a;
			Color newColor = PlayerNode.GetTeamData(PlayerToCopyFrom.Metrics.Team).color;
			
			newColor.a = oldAlpha;
			
			myListItem.Color = newColor;
		}
		//
		//	Cell.Ship
		//
		if (null != m_Cells[(int)DataColumns.Ship])
		{
			WebUIImage shipImage = Utilities.GetComponentInChildren<WebUIImage>(m_Cells[(int)DataColumns.Ship].gameObject, true);
			
			if (null != shipImage)
			{
				QuavaVoAPIModels.Option optionInfo = null;
				// The thumbnail loads only when the ship option is found.
				if (EndGamesAPIUtilities.GetOption(PlayerToCopyFrom.Metrics.ShipOptionID, out optionInfo))
					shipImage.LoadImage(optionInfo.ThumbnailUrl);
			}
		}
		
		//
		//	Cell.AsPilot
		//
		if (null != m_Cells[(int)DataColumns.AsPilot])
		{
			QuavaVoAPIModels.Option optionInfo1 = null;
			if (EndGamesAPIUtilities.GetOption(PlayerToCopyFrom.Metrics.WeaponOptionID, out optionInfo1))
			{
				m_Cells[(int)DataColumns.AsPilot].SetText( LocalizationManager.Translate("Misc_withWeapon", null, optionInfo1.Name));
			}
		}
		//
		//	Cell.Level
		//
		if (null != m_Cells[(int)DataColumns.Level])
		{
			m_Cells[(int)DataColumns.Level].SetText(PlayerToCopyFrom.Metrics.Level.ToString());
		}
		//
		//	Cell.Callsign
		//
		if (null != m_Cells[(int)DataColumns.Callsign])
		{
			m_Cells[(int)DataColumns.Callsign].SetText(PlayerToCopyFrom.Metrics.Handle);
		}
		//
		//	Cell.Level
		//
		if (null != m_Cells[(int)DataColumns.Level])
		{
			m_Cells[(int)DataColumns.Level].SetText(PlayerToCopyFrom.Metrics.Level.ToString());
		}
		//
		//	Cell.KillsPlayers
		//
		if (null != m_Cells[(int)DataColumns.KillsPlayers])
		{
			m_Cells[(int)DataColumns.KillsPlayers].SetText(PlayerToCopyFrom.Metrics.Totals.GetKills(Stats.OpponentType.Player).ToString());
		}
		//
		//	Cell.Deaths
		//
		if (null != m_Cells[(int)DataColumns.Deaths])
		{
			m_Cells[(int)DataColumns.Deaths].SetText(PlayerToCopyFrom.Metrics.Totals.TotalDeaths.ToString());
		}
		//
		//	Cell.KDRatio
		//
		if (null != m_Cells[(int)DataColumns.KDRatio])
		{
			// Shows one decimal place, so 1.666 displays as 1.7.
			string kdRatio = string.Format("{0:0.0}",PlayerToCopyFrom.Metrics.Totals.KdRatio);
			m_Cells[(int)DataColumns.KDRatio].SetText(kdRatio);
		}
		//
		//	Cell.Assists
		//
		if (null != m_Cells[(int)DataColumns.Assists])
		{
			m_Cells[(int)DataColumns.Assists].SetText(PlayerToCopyFrom.Metrics.Totals.GetAssists(Stats.OpponentType.Player).ToString());
		}
		//
		//	Cell.Score
		//
		if (null != m_Cells[(int)DataColumns.Score])
		{
			m_Cells[(int)DataColumns.Score].SetText(PlayerToCopyFrom.Metrics.Score.ToString());
		}
		//
		//	Cell.ATOMs
		//
		if (null != m_Cells[(int)DataColumns.ATOMs])
		{
			m_Cells[(int)DataColumns.ATOMs].SetText(PlayerToCopyFrom.Metrics.Totals.AtomCollected.ToString());
		}
		//
		//	Cell.ReportButton
		//	
		if (null != m_Cells[(int)DataColumns.ReportButton])
		{
			UIButton btn = m_Cells[(int)DataColumns.ReportButton].GetComponent<UIButton>();
			
			// Bots and the local player cannot be reported. Their button is disabled and faded to
			// 0.4 alpha.
			if (PlayerToCopyFrom.m_IsBot || 
			  	PlayerToCopyFrom.m_IsMe )
			{	
				if (null != btn)
				{
					btn.controlIsEnabled = false;
					Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(btn.gameObject, 0.4f);
				}	
			}
			else
			{
				if (null != btn)
				{			
					btn.controlIsEnabled = true;
					Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(btn.gameObject, 1.0f);
				}
				
				ButtonReportPlayer reportButton = m_Cells[ (int)DataColumns.ReportButton] .GetComponent<ButtonReportPlayer>();
				
				if (null != reportButton)
				{
					reportButton.SetAccountInfo(PlayerToCopyFrom.Metrics.EndAccountID, PlayerToCopyFrom.Metrics.Handle);
				}
			}
		}
		//
		//	Cell.HonorButton
		//
		if (null != m_Cells[(int)DataColumns.HonorButton])
		{
			UIButton btn = m_Cells[(int)DataColumns.HonorButton].GetComponent<UIButton>();
		
			bool isGameOver = false;
			// Honor is enabled only after game over, only for other human players, and only until
			// a request for this row has gone out.
			Messenger<bool>.BroadcastToAllListeners("IsGameOver", ref isGameOver);
			
			if (PlayerToCopyFrom.m_IsBot == false && 
			  	PlayerToCopyFrom.m_IsMe == false  && 
				isGameOver == true &&
				m_SentHonorRequest == false)
			{
				if (null != btn)
				{
					btn.controlIsEnabled = true;
					Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(btn.gameObject, 1.0f);
				}
			}
			else
			{
				if (null != btn)
				{
					btn.controlIsEnabled = false;
					Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(btn.gameObject, 0.4f);
				}				
			}
		}
		
		//
		//	Cell.AddFriendButton
		//
		if (null != m_Cells[(int)DataColumns.AddFriendButton])
		{
			UIButton btn = m_Cells[(int)DataColumns.AddFriendButton].GetComponent<UIButton>();
			bool isFriend = false;
			// isFriend stays false if no listener answers, which leaves the button enabled.
			Messenger<long,bool>.BroadcastToAllListeners("OnGetAlreadyFriend", ref PlayerToCopyFrom.Metrics.EndAccountID, ref isFriend);
			
			
			if (PlayerToCopyFrom.m_IsBot || 
			  	PlayerToCopyFrom.m_IsMe  ||
				isFriend)
			{	
				//hide it
				if (null != btn)
				{
					btn.controlIsEnabled = false;
					Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(btn.gameObject, 0.4f);
				}	
			}
			else
			{
				if (null != btn)
				{			
					btn.controlIsEnabled = true;
					Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(btn.gameObject, 1.0f);
				}
				
				ButtonFriendNeighbor invitation = m_Cells[ (int)DataColumns.AddFriendButton] .GetComponent<ButtonFriendNeighbor>();
				
				if (null != invitation)
				{
				
					invitation.SetAccountInfo(PlayerToCopyFrom.Metrics.PlatformUserID);
				}
			}
		}
		
		// find all masterykeeper classes and feed them a reference to the playernode.  The ingame GUI
		// passed PlayerNodes just as it does here with any reference it requires for that GUI.
		MasteryKeeper[] mastery = GetComponentsInChildren<MasteryKeeper>(true);
		
		// Every MasteryKeeper child receives the same player node.
		foreach(MasteryKeeper keeper in mastery)
		{
			keeper.SetFromPlayerNode(PlayerToCopyFrom);	
		}
	
	}
	
	/// <summary>
	/// Sets the properly colored strings in this table row
	/// </summary>
	/// <param name="PlayerToCopyFrom"></param>
	private void SetCellValues(PlayerNode PlayerToCopyFrom)
	{
		PopulateCellData(PlayerToCopyFrom);
	}
	
	#endregion
	
	#region Event Handlers
	
	/// <summary>
	/// Event Handler after an honor request was sent
	/// </summary>
	/// <param name="TargetAccountID"></param>
	/// <param name="MatchID"></param>
	/// <param name="HonorOptionID"></param>
	private void OnRequestHonorPlayer(ref long TargetAccountID, ref long MatchID, ref int HonorOptionID )
	{
		// Only the row whose player was honored reacts. Redrawing it disables its honor button.
		if (m_Player != null && m_Player.Metrics.EndAccountID == TargetAccountID)
		{
			m_SentHonorRequest = true;
			SetData(m_Player);
		}
	}

	/// <summary>
	/// Event handler for mouse over.
	/// </summary>
	public void OnMainButtonInputDelegate(ref POINTER_INFO ptr)
	{
		// MOVE starts the hover. MOVE_OFF is confirmed by a raycast before the hover ends.
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
		{
			if (!m_IsMouseOver)
				MouseEntered();
		}
		else if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
		{
			if (m_IsMouseOver)
				CheckIfMouseExited();
		}
	}
	
	public void MouseEntered()
	{
		m_IsMouseOver = true;
		
		Messenger<bool,PlayerNode>.BroadcastToAllListeners("MouseOverTableRow", ref m_IsMouseOver, ref m_Player);
	}
	
	public void MouseExited()
	{
		m_IsMouseOver = false;
		
		Messenger<bool,PlayerNode>.BroadcastToAllListeners("MouseOverTableRow", ref m_IsMouseOver, ref m_Player);
	}
	
	private void FixedUpdate()
	{
		// While hovered, each fixed step rechecks with a raycast, so the hover ends even without a
		// MOVE_OFF event.
		if (m_IsMouseOver)
		{
			CheckIfMouseExited();	
		}
	}
	
	private void CheckIfMouseExited()
	{
		if (null != myListItem)
		{
			// Uses the stereoscopic mouse position with the list item's camera. Assumes the list
			// item has a Collider.
			Vector3 mousePosition = RealDUtilities.GetStereoscopicCameraMousePosition();
    		
			Ray ray = myListItem.RenderCamera.ScreenPointToRay(mousePosition);
			RaycastHit hit;
	    	
    		if (myListItem.GetComponent<Collider>().Raycast(ray, out hit, Mathf.Infinity) == false)
			{
       			MouseExited();	
			}
		}
	}
	
	protected void OnHonorButtonPressed()
	{
		if (null != m_Player)
		{
			if (!m_Player.m_IsMe)
			{
				// Stays -1 when no local team is reported, and then no panel is shown.
				int localTeam = -1;
				Messenger<int>.BroadcastToAllListeners("GetLocalTeam", ref localTeam);
				
				if (!(localTeam == -1))
				{
					// Here isFriend means same team, not friend list.
					bool isFriend = (localTeam == m_Player.Metrics.Team);
					
					//we can only handle situations where the PlayerStatsNeighborPanel can handle the panel containership
					//this is because it is designed so that everything is based on its own local coordinates
					float y = transform.position.y;
				
					// The row's world y is passed so the panel lines up with this row.
					Messenger<long,bool,float>.BroadcastToAllListeners("BringInHonorPanel", ref m_Player.Metrics.EndAccountID, ref isFriend, ref y);
				}
			}
		}
	}
	
	#endregion
}
