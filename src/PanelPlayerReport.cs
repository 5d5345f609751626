/*
 * Runs a message-box panel that either sends free-text feedback or reports another player under a
 * chosen subtype, depending on m_ReportType. OpenPlayerReport stores the target and asks the
 * message box to show this panel. MessageBoxPanelChange resets the form on show and locks player
 * controls while the panel is up. Feedback is sent when the panel is dismissed, while a player
 * report goes out from PlayerReport_Send only once a subtype is picked; otherwise the subtype
 * label flashes and shakes. SendReport packs the fields into PlayerReportData and broadcasts it to
 * any listener.
 */
using System;
using System.Collections;
using UnityEngine;

public class PanelPlayerReport : MonoBehaviour
{
	public enum ReportType
	{
		FEEDBACK,
		REPORT_PLAYER
	}

	[Serializable]
	public class DropdownValues
	{
		public SpriteText m_DropdownSelectionText;

		public UIComboBoxEntry m_DropdownEntryPrefab;

		public GameObject m_DropdownParent;

		public UIPanelManager m_DropdownPanelManager;

		public Vector3 m_DropdownInitialOffset = Vector3.zero;

		public Vector3 m_DropdownEntrySpacing = Vector3.zero;
	}

	public UITextField m_EditBox;

	public SpriteText m_ReportedPlayerName;

	public PanelPlayerReport.ReportType m_ReportType;

	public PanelPlayerReport.DropdownValues m_SubtypeDropdownValues;

	public string[] m_SubtypeValues;

	public SpriteText m_SubtypeLabel;

	public Vector3 m_SubtypeLabelPosition;

	protected string m_OriginalEditBoxText = string.Empty;

	/// <summary>
	/// -1 means no reported player; SendReport resets it so a later report does not carry an old
	/// target.
	/// </summary>
	protected long m_ReportedEndAccountID = -1L;

	/// <summary>
	/// -1 until a dropdown entry is chosen; PlayerReport_Send refuses to send while it is negative.
	/// </summary>
	protected int m_CurrentSubType = -1;

	public void OnEnable()
	{
		Messenger<bool>.AddListener(base.gameObject, "MessageBoxPanelChange", new Callback<bool>(this.OnMessageBoxPanelChange));
		Messenger<string, long>.AddListener(base.gameObject, "OpenPlayerReport", new Callback<string, long>(this.OnOpenPlayerReport));
		Messenger<int>.AddListener(base.gameObject, "PlayerReportSubtypeEntrySelected", new Callback<int>(this.OnPlayerReportSubtypeEntrySelected));
	}

	public void OnDisable()
	{
		Messenger<bool>.RemoveListener(base.gameObject, "MessageBoxPanelChange", new Callback<bool>(this.OnMessageBoxPanelChange));
		Messenger<string, long>.RemoveListener(base.gameObject, "OpenPlayerReport", new Callback<string, long>(this.OnOpenPlayerReport));
		Messenger<int>.RemoveListener(base.gameObject, "PlayerReportSubtypeEntrySelected", new Callback<int>(this.OnPlayerReportSubtypeEntrySelected));
	}

	public void Start()
	{
		if (null != this.m_EditBox && null != this.m_EditBox.spriteText)
		{
			// The edit box's starting text is kept so each showing can restore it.
			this.m_OriginalEditBoxText = this.m_EditBox.spriteText.Text;
		}
		if (null != this.m_SubtypeLabel)
		{
			this.m_SubtypeLabelPosition = this.m_SubtypeLabel.transform.localPosition;
		}
		this.PopulateDropdown();
	}

	private void OnMessageBoxPanelChange(ref bool bringIn)
	{
		// Feedback goes out when the panel leaves; SendReport itself drops it if the text is
		// empty.
		if (!bringIn && this.m_ReportType == PanelPlayerReport.ReportType.FEEDBACK)
		{
			this.SendReport();
		}
		if (bringIn)
		{
			if (this.m_ReportType == PanelPlayerReport.ReportType.REPORT_PLAYER)
			{
				this.ResetSelection();
			}
			if (null != this.m_EditBox)
			{
				this.m_EditBox.Text = string.Empty;
				if (null != this.m_EditBox.spriteText)
				{
					this.m_EditBox.spriteText.Text = this.m_OriginalEditBoxText;
				}
			}
		}
		// Controls follow the panel: locked when it comes in, unlocked when it leaves.
		Messenger<bool>.BroadcastToAllListeners("SetPlayerControlsLocked", ref bringIn);
	}

	private void SendReport()
	{
		string text = (!(null != this.m_EditBox)) ? string.Empty : this.m_EditBox.Text;
		if (this.m_ReportType == PanelPlayerReport.ReportType.FEEDBACK && string.IsNullOrEmpty(text))
		{
			return;
		}
		QuavaVoAPIModels.PlayerReportData data = new QuavaVoAPIModels.PlayerReportData();
		if (this.m_ReportedEndAccountID >= 0L)
		{
			data.ReportedEndAccountID = new long?(this.m_ReportedEndAccountID);
		}
		if (MetricsAPI.s_MatchID != 0L)
		{
			data.MatchID = new long?(MetricsAPI.s_MatchID);
		}
		// The enum value is the sent type: FEEDBACK gives 0, REPORT_PLAYER gives 1.
		data.Type = (byte)this.m_ReportType;
		if (this.m_ReportType == PanelPlayerReport.ReportType.REPORT_PLAYER)
		{
			// Player reports reach here only through PlayerReport_Send, which has already checked
			// that a subtype is chosen.
			data.Subtype = new short?((short)this.m_CurrentSubType);
		}
		data.Message = ((!string.IsNullOrEmpty(text)) ? text : string.Empty);
		Messenger<QuavaVoAPIModels.PlayerReportData>.BroadcastToAllListeners("DrameLor:PlayerReport", ref data);
		this.m_ReportedEndAccountID = -1L;
	}

	private void OnOpenPlayerReport(ref string PlayerName, ref long PlayerEndAccountID)
	{
		// A feedback panel ignores the request entirely.
		if (this.m_ReportType == PanelPlayerReport.ReportType.REPORT_PLAYER)
		{
			if (null != this.m_ReportedPlayerName)
			{
				this.m_ReportedPlayerName.Text = PlayerName;
			}
			this.m_ReportedEndAccountID = PlayerEndAccountID;
			string text = base.name;
			MonoBehaviour obj = this;
			string empty = string.Empty;
			string empty2 = string.Empty;
			Messenger<string, MonoBehaviour, string, string>.Broadcast(base.gameObject, "MessageBox", ref text, ref obj, ref empty, ref empty2, false);
		}
	}

	private void OnPlayerReportSubtypeEntrySelected(ref int Index)
	{
		if (this.m_SubtypeDropdownValues != null && this.m_ReportType == PanelPlayerReport.ReportType.REPORT_PLAYER)
		{
			this.m_CurrentSubType = Index;
			// The index is stored even when it has no label; only the label update is
			// range-checked.
			if (this.m_SubtypeValues.Length > Index)
			{
				this.m_SubtypeDropdownValues.m_DropdownSelectionText.Text = this.m_SubtypeValues[Index];
			}
			this.m_SubtypeDropdownValues.m_DropdownPanelManager.Dismiss();
		}
	}

	private void PlayerReport_Send()
	{
		if (this.m_CurrentSubType < 0)
		{
			// With no subtype yet, the label is flashed and shaken instead of sending, and the box
			// stays open.
			base.StartCoroutine(this.AnimateLabel(this.m_SubtypeLabel, this.m_SubtypeLabelPosition));
		}
		else
		{
			this.SendReport();
			string objectName = base.name;
			Messenger<string>.Broadcast(base.gameObject, "DismissMessageBox", ref objectName);
		}
	}

	private void ResetSelection()
	{
		this.m_CurrentSubType = -1;
		if (this.m_SubtypeDropdownValues != null)
		{
			this.m_SubtypeDropdownValues.m_DropdownSelectionText.Text = "<Click To Choose>";
		}
	}

	private void PopulateDropdown()
	{
		if (this.m_SubtypeDropdownValues != null && this.m_ReportType == PanelPlayerReport.ReportType.REPORT_PLAYER)
		{
			this.ResetSelection();
			for (int i = 0; i < this.m_SubtypeValues.Length; i++)
			{
				// Entry i sits at parent position + initial offset + i × spacing; e.g. spacing
				// (0,-20,0) puts entry 2 forty units below entry 0.
				UIComboBoxEntry uIComboBoxEntry = UnityEngine.Object.Instantiate(this.m_SubtypeDropdownValues.m_DropdownEntryPrefab, this.m_SubtypeDropdownValues.m_DropdownParent.transform.position + this.m_SubtypeDropdownValues.m_DropdownInitialOffset + this.m_SubtypeDropdownValues.m_DropdownEntrySpacing * (float)i, Quaternion.identity) as UIComboBoxEntry;
				uIComboBoxEntry.transform.parent = this.m_SubtypeDropdownValues.m_DropdownParent.transform;
				uIComboBoxEntry.m_Index = i;
				Utilities.UpdateTextOnParentAndChildren(uIComboBoxEntry.GetComponentInChildren<SpriteText>(), this.m_SubtypeValues[i], false);
			}
		}
	}

	private IEnumerator AnimateLabel(SpriteText label, Vector3 labelPosition)
	{
		// The check is on the field, while the animation drives the label passed in.
		if (null == this.m_SubtypeLabel)
		{
			yield break;
		}
		float duration = 1f;
		Color animColor = Color.red;
		Color normalColor = Color.white;
		float shakeFrequency = 8f;
		float shakeAmplitude = 4f;
		float curTime = Time.time;
		while (true)
		{
			float delta = Time.time - curTime;
			if (delta >= duration)
			{
				break;
			}
			// Over one second the colour moves linearly from red to white, and x shakes by
			// 4·(1−t)·sin(2π·8·t), eight swings shrinking to zero. E.g. at t=1/32 the sine is 1,
			// giving an offset of about 3.9.
			float normalizedDelta = delta / duration;
			Color curColor = Color.white;
			curColor.r = Mathf.Lerp(animColor.r, normalColor.r, normalizedDelta);
			curColor.g = Mathf.Lerp(animColor.g, normalColor.g, normalizedDelta);
			curColor.b = Mathf.Lerp(animColor.b, normalColor.b, normalizedDelta);
			label.Color = curColor;
			Vector3 curPos = labelPosition;
			curPos.x += shakeAmplitude * (1f - normalizedDelta) * Mathf.Sin(normalizedDelta * 2f * 3.14159274f * shakeFrequency);
			label.transform.localPosition = curPos;
			yield return null;
		}
		// The final state is set exactly, since the last animated frame stops short of t=1.
		label.Color = Color.white;
		label.transform.localPosition = labelPosition;
		yield break;
	}
}
