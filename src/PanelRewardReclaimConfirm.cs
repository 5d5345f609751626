/*
 * Confirmation dialog for reclaiming a match reward. A show request carries the currency and
 * experience amounts and a match ID. If the player owns no WarMark option, a message box is shown
 * instead, with a callback leading to the shop; otherwise the amounts are shown and the panel
 * comes in. Accepting broadcasts a finish request for the stored match ID with the WarMark option,
 * then closes. The matching finish or error event then either forwards the rewards to the result
 * panel or shows an error box.
 */
using UnityEngine;

public class PanelRewardReclaimConfirm : MonoBehaviour
{
	public SpriteText m_IgcReward;
	public SpriteText m_XpReward;
	public UIButton m_BtnAccept;
	public UIButton m_BtnCancel;

	protected int m_XpAmount = -1;
	protected int m_IgcAmount = -1;
	/// <summary>
	/// -1 means no match is pending; the finish handlers only react to an event whose ID equals
	/// this value, and a finished match sets it back.
	/// </summary>
	protected long m_MatchID = -1;

	private void Awake()
	{
		// The buttons call handlers by method name, so renaming those methods means changing these
		// strings too.
		if(null != m_BtnAccept) { m_BtnAccept.scriptWithMethodToInvoke = this; m_BtnAccept.methodToInvoke = "OnAccept"; }
		if(null != m_BtnCancel) { m_BtnCancel.scriptWithMethodToInvoke = this; m_BtnCancel.methodToInvoke = "OnCancel"; }
	}

	private void OnEnable()
	{
		Messenger<int, int, long>.AddListener(gameObject, "ShowRewardReclaimConfirm", OnShowRewardReclaimConfirm);
		Messenger<long, int, double, int>.AddListener(gameObject, "DrameLor:OnlineMatchFinished", OnOnlineMatchFinished);
		Messenger<long, int>.AddListener(gameObject, "DrameLor:OnlineMatchFinishError", OnOnlineMatchFinishError);
	}
	private void OnDisable()
	{
		Messenger<int, int, long>.RemoveListener(gameObject, "ShowRewardReclaimConfirm", OnShowRewardReclaimConfirm);
		Messenger<long, int, double, int>.RemoveListener(gameObject, "DrameLor:OnlineMatchFinished", OnOnlineMatchFinished);
		Messenger<long, int>.RemoveListener(gameObject, "DrameLor:OnlineMatchFinishError", OnOnlineMatchFinishError);
	}

	private void OnShowRewardReclaimConfirm(ref int IgcReward, ref int XpReward, ref long MatchID)
	{
		// With zero or fewer WarMark options owned the dialog is not shown; the message box's
		// second callback name points at GetMoreMarks.
		if(0 >= EndGamesAPIUtilities.GetOptionCount((int)ECustomizedOptionTypes.WarMark))
		{
			MonoBehaviour[] clickObj = new MonoBehaviour[] { this };
			string[]		clickFun = new string[] { "", "GetMoreMarks" };
			string			panelname = "MessageBox_YesNo";

			string dateFun = LocalizationManager.Translate("Error_SorryyouneedtobuyanEpicWarMark");
			string[] btnNames = new string[] { "|"+LocalizationManager.Translate("UImainmenuassets_OK") };
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref panelname, ref clickObj[0], ref clickFun[0], ref clickFun[1], ref dateFun, ref btnNames[0]);
		}
		else
		{
			m_XpAmount = XpReward;
			m_IgcAmount = IgcReward;
			m_MatchID = MatchID;

			if(null != m_IgcReward) m_IgcReward.Text = IgcReward.ToString();
			if(null != m_XpReward) m_XpReward.Text = XpReward.ToString();

			BringInSelf();
		}
	}

	private void OnOnlineMatchFinished(ref long MatchID, ref int RewardOptionID, ref double IgcReward, ref int XpReward)
	{
		if(MatchID == m_MatchID)
		{
			// The currency reward arrives as a double and is floored, so 12.9 becomes 12, before
			// going to the result panel.
			int IgcRewardInt = Mathf.FloorToInt((float)IgcReward);
			Messenger<int, int>.BroadcastToAllListeners("ShowRewardReclaimResult", ref IgcRewardInt, ref XpReward);
			m_MatchID = -1;
		}
	}
	private void OnOnlineMatchFinishError(ref long MatchID, ref int RewardOptionID)
	{
		if(MatchID == m_MatchID)
		{
			MonoBehaviour[] clickObj = new MonoBehaviour[] { this };
			string[]		clickFun = new string[] { "" };
			string			panelname = "MessageBox_YesNo";

			string dateFun = LocalizationManager.Translate("Error_Sorrytherewasanerrorupdatedthereward");
			string[] btnNames = new string[] { "|"+LocalizationManager.Translate("UImainmenuassets_OK") };
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref panelname, ref clickObj[0], ref clickFun[0], ref clickFun[0], ref dateFun, ref btnNames[0]);
		}
	}

	private void GetMoreMarks()
	{
		// Opens the shop menu and then asks the shop to switch to the tab named by that button
		// string.
		MainMenuManager.Menu storeMenu = MainMenuManager.Menu.Shop;
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref storeMenu);
		string activateTab = "Button - War Marks";
		Messenger<string>.BroadcastToAllListeners("ToggleShopPanel", ref activateTab);
	}

	private void OnAccept()
	{
		int optionID = (int)ECustomizedOptionTypes.WarMark;
		Messenger<long, int>.BroadcastToAllListeners("DrameLor:RequestOnlineMatchFinish", ref m_MatchID, ref optionID);
		DismissSelf();
	}
	private void OnCancel()
	{
		DismissSelf();
	}

	private void DismissSelf() { UIPanel myPan = this.GetComponent<UIPanel>(); if(null != myPan) myPan.Dismiss(); }
	private void BringInSelf() { UIPanel myPan = this.GetComponent<UIPanel>(); if(null != myPan) myPan.BringIn(); }
}
