/*
 * Renders one calendar day. SetReward fixes its day number, reward amount and border colour during
 * setup; SetStatus later relabels it by number or as today, recolours the border and shows the
 * lock overlay when locked.
 */
using UnityEngine;
using ENDGames;
using ENDGames.Localization;

public class PanelDailyCalendarDay : MonoBehaviour
{
    public SpriteText m_DayNumber;
    public SpriteText m_Amount;
    public PackedSprite m_Border;
    public PackedSprite m_Overlay;

    private int m_Day;

    /// <summary>
    /// Border and overlay start active; SetStatus may hide the overlay afterwards.
    /// </summary>
    public void Start()
    {
        if (null != m_Border)
            m_Border.gameObject.SetActive(true);
        if (null != m_Overlay)
            m_Overlay.gameObject.SetActive(true);
    }
    
    public void SetReward(int day, QuavaVoAPIModels.DailyProperties.DayReward reward, Color color)
    {
        m_Day = day;

        if (null != m_DayNumber)
            m_DayNumber.Text = LocalizationManager.Translate("UImainmenuassets_DayX", null, day);

        // N0 formats with group separators and no decimals, for example 1500 as "1,500" under an
        // English culture.
        if (null != m_Amount)
            m_Amount.Text = reward.Count.ToString("N0");

        if(null != m_Border)
            m_Border.Color = color;
    }

    public void SetStatus(Color color, bool locked, bool today)
    {
        if (null != m_DayNumber)
            m_DayNumber.Text = LocalizationManager.Translate(today==false ? "UImainmenuassets_DayX" : "UImainmenuassets_Today", null, m_Day);

        if (null != m_Border)
            m_Border.Color = color;

        if (null != m_Overlay)
            m_Overlay.gameObject.SetActive(locked);
    }
}
