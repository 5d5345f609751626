/*
 * Binds a SpriteText label and/or a UIProgressBar on the same GameObject to one field of the
 * current user record: XP, rank or username. The values are pulled by broadcast when enabled if a
 * user is already loaded, and again whenever the load-complete or refreshed messages arrive. A
 * component with neither widget removes itself in Awake.
 */
using UnityEngine;
using QuavaVo.Localization;

public class PlayerValuesListener : MonoBehaviour
{
	public enum Type
	{
		XP,
		RANK,
		USERNAME,
	}

	public Type m_Type;
	protected SpriteText m_Display = null;
	protected UIProgressBar m_ProgressBar = null;

	void Awake()
	{
		m_Display = GetComponent<SpriteText>();
		m_ProgressBar = GetComponent<UIProgressBar>();

		if (null == m_Display && null == m_ProgressBar)
		{
			// Only the component itself is destroyed, not its GameObject, when there is nothing on
			// it to show a value.
			DestroyImmediate(this);
		}
	}

	void DelayedStart()
	{
		// Display the loading UI text
		if (null != m_Display)
		{
			m_Display.Text = string.Empty;
		}

		// Clear the bar
		if (null != m_ProgressBar)
		{
			m_ProgressBar.Value = 0.0f;
		}

		// Starts false, so if no listener answers the broadcast nothing is shown until a load or
		// refresh message comes in.
		bool isUserLoaded = false;
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref isUserLoaded);
		if (isUserLoaded)
		{
			OnUserInfoRefreshed();
		}

	}

	void OnEnable()
	{
		Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnUserInfoRefreshed);
		Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", OnUserInfoRefreshed);

		// DelayedStart is scheduled through Invoke rather than called here; OnDisable's
		// CancelInvoke drops it if the object is disabled before it runs.
		Invoke("DelayedStart", 0.0f);

	}

	void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnUserInfoRefreshed);
		Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnUserInfoRefreshed);

		CancelInvoke();
	}

	void OnUserInfoRefreshed()
	{
		if (null != m_Display)
		{
			string value = GetDisplayValue();
			// The widgets are written only when the value differs from what is shown.
			if (m_Display.Text != value)
			{
				m_Display.Text = value;
			}
		}

		if (null != m_ProgressBar)
		{
			float progressValue = GetProgressValue();
			if (m_ProgressBar.Value != progressValue)
			{
				m_ProgressBar.Value = progressValue;
			}
		}
	}


	string GetDisplayValue()
	{
		QuavaVoAPIModels.UserRecord record = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref record);

		if (null != record)
		{
			if (m_Type == Type.XP)
			{
				// "N0" adds group separators and no decimals, e.g. "1,250 / 2,000" under an
				// English culture.
				return record.CurrentLvlXP.ToString("N0") + " / " + record.NextLvlXP.ToString("N0");
			}
			else if (m_Type == Type.RANK)
			{
				return record.Lvl.ToString("N0");
			}
			else if (m_Type == Type.USERNAME)
			{
				return record.Handle;
			}
		}

		return string.Empty;
	}

	float GetProgressValue()
	{
		if (Type.XP == m_Type || Type.RANK == m_Type)
		{
			QuavaVoAPIModels.UserRecord record = null;
			Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref record);

			if (null != record)
			{
				if (m_Type == Type.XP)
				{
					// Fill is the share of XP reached, e.g. 250 / 1000 = 0.25. A next-level XP of
					// zero or below gives a full bar instead of a division by zero.
					return record.NextLvlXP <= 0 ? 1.0f : (float)record.CurrentLvlXP / (float)record.NextLvlXP;
				}
				else if (m_Type == Type.RANK)
				{
					// A rank bar is always full once a record is available; username bars and a
					// missing record give 0.
					return 1.0f;
				}
			}
		}

		return 0;
	}
}
