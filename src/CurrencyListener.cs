using System;
using Device;
using static QuavaVoAPIModels;
using UnityEngine;

public class CurrencyListener : MonoBehaviour
{
    public enum Type
    {
        IGC,
        IAP,
        OPTION,
        APPOINTMENT,
        DAILY_GAME
    }

    public Type m_Type;

    public int m_OptionValue;

    public BasicEffect m_EffectToPlayOnIncrease;

    public float m_EffectSpazTimer = 0.125f;

    private bool m_OKToPlayEffect = true;

    private bool m_Initialized;

    private int m_OldValue;

    private TimeSpan m_AppointmentTimeRemaining = new TimeSpan(0L);

    private SpriteText m_Display;

    private void Awake()
    {
        m_Display = GetComponent<SpriteText>();
        if (null == m_Display)
        {
            // Removes only this component. Every later method assumes m_Display is set.
            UnityEngine.Object.DestroyImmediate(this);
        }
    }

    private void Start()
    {
        m_Display.Text = string.Empty;
        bool isRefreshed = false;
        // If user info loaded before this object existed, no load message will arrive, so show the
        // value now.
        Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref isRefreshed);
        if (isRefreshed)
        {
            OnUserInfoRefreshed();
        }
    }

    private void OnEnable()
    {
        Messenger.AddListener(base.gameObject, "DrameLor:LoadUserInfoComplete", OnUserInfoRefreshed);
        Messenger.AddListener(base.gameObject, "DrameLor:UserInfoRefreshed", OnUserInfoRefreshed);
        Messenger<UserOptionUpdateList>.AddListener(base.gameObject, "DrameLor:UserOptionsUpdated", OnOptionUpdate);
    }

    private void OnDisable()
    {
        Messenger.RemoveListener(base.gameObject, "DrameLor:LoadUserInfoComplete", OnUserInfoRefreshed);
        Messenger.RemoveListener(base.gameObject, "DrameLor:UserInfoRefreshed", OnUserInfoRefreshed);
        Messenger<UserOptionUpdateList>.RemoveListener(base.gameObject, "DrameLor:UserOptionsUpdated", OnOptionUpdate);
    }

    private void Update()
    {
        // Appointment countdowns are recomputed every frame. The daily countdown waits until a
        // first refresh has run.
        if (m_Type == Type.APPOINTMENT)
        {
            OnUserInfoRefreshed();
        }
        if (m_Type == Type.DAILY_GAME && m_Initialized)
        {
            OnUserInfoRefreshed();
        }
    }

    private void OnUserInfoRefreshed()
    {
        GetValue(out var strval, out var intval);
        // An unchanged text does nothing. m_Initialized is still set, so the first refresh never
        // plays the effect.
        if (m_Display.Text != strval)
        {
            m_Display.Text = strval;
            // m_OldValue is only raised here, so after a drop the effect plays again only once the
            // value passes the previous high.
            if (intval > m_OldValue && m_Initialized)
            {
                m_OldValue = intval;
                if (m_OKToPlayEffect && m_EffectToPlayOnIncrease != null)
                {
                    BasicEffect.PlayEffect(base.gameObject, m_EffectToPlayOnIncrease);
                    m_OKToPlayEffect = false;
                    // Rate-limits the effect to once per m_EffectSpazTimer seconds, 0.125 by
                    // default.
                    Invoke("OKToPlayEffectAgain", m_EffectSpazTimer);
                }
            }
        }
        m_Initialized = true;
    }

    private void OKToPlayEffectAgain()
    {
        m_OKToPlayEffect = true;
    }

    private void OnOptionUpdate(ref UserOptionUpdateList newOptions)
    {
        OnUserInfoRefreshed();
    }

    private void GetValue(out string strval, out int intval)
    {
        strval = string.Empty;
        intval = 0;
        if (m_Type == Type.IGC || m_Type == Type.IAP || m_Type == Type.DAILY_GAME)
        {
            UserRecord Info = null;
            Messenger<UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref Info);
            if (Info != null)
            {
                if (m_Type == Type.IGC)
                {
                    // "N0" adds group separators and no decimals, e.g. 12345 shows as "12,345" in
                    // an en-US culture. The cast truncates.
                    strval = Info.IgcBalance.ToString("N0");
                    intval = (int)Info.IgcBalance;
                    return;
                }
                if (m_Type == Type.IAP)
                {
                    strval = Info.PcBalance.ToString("N0");
                    intval = (int)Info.PcBalance;
                    Messenger.BroadcastToAllListeners("PCBalanceChanged");
                    return;
                }
                if (m_Type == Type.DAILY_GAME)
                {
                    TimeSpan dailyTimeRemaining = TimeSpan.Zero;
                    // TimezoneOffset is in minutes and subtracted. With offset 300 at 03:00 UTC
                    // the local time is 22:00, leaving 2:00:00 until local midnight. If the last
                    // play falls on another local day, the countdown is zero.
                    if (Info.LastDailyPlay.HasValue && DateTime.UtcNow > Info.LastDailyPlay)
                    {
                        DateTime localDateTime = DateTime.UtcNow.AddMinutes(0.0 - Info.TimezoneOffset);
                        int todayDaysFromCentury = Utilities.GetTimeSinceCentury(localDateTime).Days;
                        int lastDailyPlayDaysFromCentury = Utilities.GetTimeSinceCentury(Info.LastDailyPlay.Value.AddMinutes(0.0 - Info.TimezoneOffset)).Days;
                        if (todayDaysFromCentury == lastDailyPlayDaysFromCentury)
                        {
                            dailyTimeRemaining = TimeSpan.FromDays(1.0) - localDateTime.TimeOfDay;
                        }
                    }
                    strval = Utilities.TimeSpanToHourMinSec(dailyTimeRemaining);
                    // Seconds is the 0-59 component, not the total, so increases are judged on
                    // that component.
                    intval = dailyTimeRemaining.Seconds;
                    return;
                }
            }
        }
        if (m_Type == Type.OPTION)
        {
            Option option = null;
            Messenger<int, Option>.BroadcastToAllListeners("DrameLor:GetOption", ref m_OptionValue, ref option);
            if (option != null)
            {
                if (option.UserValues != null)
                {
                    if (option.MaxCount > 0)
                    {
                        // With a cap the text reads e.g. "3/10". Without one it is just the count.
                        strval = option.UserValues.Count.ToString("N0") + "/" + option.MaxCount.ToString("N0");
                        intval = option.UserValues.Count;
                    }
                    else
                    {
                        strval = option.UserValues.Count.ToString("N0");
                        intval = option.UserValues.Count;
                    }
                }
                else if (option.MaxCount > 0)
                {
                    strval = "0/" + option.MaxCount.ToString("N0");
                    intval = 0;
                }
                else
                {
                    strval = "0";
                    intval = 0;
                }
                return;
            }
        }
        if (m_Type == Type.APPOINTMENT)
        {
            m_AppointmentTimeRemaining = EndGamesAPIUtilities.GetTimeUntilAppointmentFinish(m_OptionValue);
            strval = Utilities.TimeSpanToHourMinSec(m_AppointmentTimeRemaining);
            intval = m_AppointmentTimeRemaining.Seconds;
            return;
        }
        // Reached when user info or the option is missing, leaving the display blank.
        strval = string.Empty;
        intval = 0;
    }
}
