/*
 * Shows the player's experience and currency bonus as two rotating gauges with percentage labels.
 * Each refresh reads the user record over the messenger, works out bonus and multiplier values,
 * updates the labels and boost frames, and stores gauge targets. The gauges animate from their
 * current value to the target when the panel starts coming in, or on a refresh while visible if a
 * target changed. Dismissal resets the current values to zero.
 */
using UnityEngine;

public class PanelPowerHeadsUp : PanelUtility
{
	public UIGaugeRotate _gaugeXpBonus = null;
	public UIGaugeRotate _gaugeIgcBonus = null;
	public PackedSprite _XpBonusBoostFrame = null;
	public PackedSprite _IgcBonusBoostFrame = null;
	public SpriteText _XpBonusMeterText = null;
	public SpriteText _IgcBonusMeterText = null;
	public SpriteText _XpRewardMultiplierText = null;
	public SpriteText _IgcRewardMultiplierText = null;

	//----OTHER------
	protected float _MeterFillTime = 2;

	//----CURRENT VALUES-----
	protected float _CurrentXpMeterValue = 0;
	protected float _CurrentIgcMeterValue = 0;
	/// <summary>
	/// Targets written by each refresh and copied into the current values once an animation starts.
	/// </summary>
	protected float _NextXpMeterValue = 0;
	protected float _NextIgcMeterValue = 0;

	override public void OnEnable()
	{
		base.OnEnable();

		bool isLoaded = false;
		// The flag is filled in by reference; if data is already loaded the panel refreshes now
		// instead of waiting for the next event.
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref isLoaded);
		if (isLoaded) OnLoadUserInfoComplete();
		Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfoComplete);
		Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfoComplete);

	}

    override public void OnDisable()
	{
		base.OnDisable();
		Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfoComplete);
		Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfoComplete);
	}

	//----EVENT fired when user data loads from server ---
	private void OnLoadUserInfoComplete()
	{
		QuavaVoAPIModels.UserRecord lastUserRecord = null;

		// The record is returned through the ref argument; if it is still null afterwards, nothing
		// is updated.
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref lastUserRecord);

		if(null != lastUserRecord)
		{
			// A boost is active while its expiry is later than the current UTC time or while its
			// count is positive.
			bool xpBoostActive = (lastUserRecord.XPExpire != null && lastUserRecord.XPExpire > System.DateTime.UtcNow) || lastUserRecord.XPCount > 0;
			bool igcBoostActive = (lastUserRecord.IgcExpire != null && lastUserRecord.IgcExpire > System.DateTime.UtcNow) || lastUserRecord.IgcCount > 0;
			float calculatedBonus = ((float)lastUserRecord.Bonus) * 0.001f;
	

			float calculatedXpBonus = xpBoostActive ? XpRewards.WIN_BOOST : calculatedBonus;
			float calculatedIgcBonus = igcBoostActive ? XpRewards.WIN_BOOST : calculatedBonus;

			// Without a boost the multiplier is the bonus as a share of a 0.25 cap: a Bonus of 150
			// gives 0.15 and 60%, while 0.40 caps to 100%.
			float rewardXpMultiplier = xpBoostActive ? XpRewards.WIN_BOOST : (Mathf.Min(calculatedXpBonus, .25f) / .25f);
			float rewardIgcMultiplier = igcBoostActive ? XpRewards.WIN_BOOST : (Mathf.Min(calculatedIgcBonus, .25f) / .25f);


			if(null != _XpBonusBoostFrame) _XpBonusBoostFrame.Hide(!xpBoostActive);
			if(null != _IgcBonusBoostFrame) _IgcBonusBoostFrame.Hide(!igcBoostActive);

			//----UPDATE TEXT FIELDS----
			Utilities.UpdateTextOnParentAndChildren(_XpBonusMeterText, (calculatedXpBonus * 100).ToString("N0") + "%", false);
			Utilities.UpdateTextOnParentAndChildren(_IgcBonusMeterText, (calculatedIgcBonus * 100).ToString("N0") + "%", false);
			Utilities.UpdateTextOnParentAndChildren(_XpRewardMultiplierText, (rewardXpMultiplier* 100).ToString("N0") + "%", false);
			Utilities.UpdateTextOnParentAndChildren(_IgcRewardMultiplierText, (rewardIgcMultiplier * 100).ToString("N0") + "%", false);

			// Targets are clamped to 1 so a gauge never goes past full.
			_NextXpMeterValue = Mathf.Min(calculatedXpBonus, 1);
			_NextIgcMeterValue = Mathf.Min(calculatedIgcBonus, 1);

			//----FILL THE METERS IF PANEL IS VISIBLE AND VALUES CHANGED---
			if(m_IsVisible && (!Mathf.Approximately(_NextXpMeterValue, _CurrentXpMeterValue) || !Mathf.Approximately(_NextIgcMeterValue, _CurrentIgcMeterValue)))
			{
				DoGaugeAnimations();
			}
		}
	}

	override public void OnBringInStart(EZTransition EZTFinished )
	{
		base.OnBringInStart(EZTFinished);

		DoGaugeAnimations();
	}

	override public void OnDismissEnd(EZTransition EZTFinished)
	{
		base.OnDismissEnd(EZTFinished);

		// Starting from zero makes the next bring-in fill the gauges up from empty.
		_CurrentXpMeterValue = 0;
		_CurrentIgcMeterValue = 0;
	}

	//----BEGIN START ANIMATIONS-----
	private void InitGaugeAnimations()
	{
		if(null != _gaugeXpBonus) _gaugeXpBonus.BeginRotate(_CurrentXpMeterValue, _CurrentXpMeterValue, 0);
		if(null != _gaugeIgcBonus) _gaugeIgcBonus.BeginRotate(_CurrentIgcMeterValue, _CurrentIgcMeterValue, 0);
	}

	//----BEGIN START ANIMATIONS-----
	private void DoGaugeAnimations()
	{
		
		if(null != _gaugeXpBonus) _gaugeXpBonus.BeginRotate(_CurrentXpMeterValue, _NextXpMeterValue, _MeterFillTime);
		if(null != _gaugeIgcBonus) _gaugeIgcBonus.BeginRotate(_CurrentIgcMeterValue, _NextIgcMeterValue, _MeterFillTime);
		
		//----Store these values to use later and compare --------
		_CurrentXpMeterValue = _NextXpMeterValue;
		// Recording targets as current lets a later refresh with equal values skip the animation.
		_CurrentIgcMeterValue = _NextIgcMeterValue;
		
	}

}
