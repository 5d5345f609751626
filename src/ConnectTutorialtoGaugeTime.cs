/*
 * Writes a tutorial popup's timer into a SpriteText. Start caches the popup's maximum dismiss
 * time, and Update writes the elapsed time every frame. SetTimeString can turn elapsed time into
 * time remaining, then formats it as plain seconds, as the largest whole unit, or as minutes and
 * seconds.
 */
using System;
using UnityEngine;

public class ConnectTutorialtoGaugeTime : MonoBehaviour
{
    public TutorialPopup m_TutorialPopup;
    public string m_FormatString = "F1";

    public SpriteText m_SpriteText;
    public bool m_CountDown;
    public bool m_ClockDisplay;
    public bool m_OnlySeconds;

    private float m_MaxTime;

    private void Start()
    {
        if(m_TutorialPopup != null && m_SpriteText != null)
        {
            SetTimeString(m_TutorialPopup.m_MaxTimeToDismiss);
            m_MaxTime = m_TutorialPopup.m_MaxTimeToDismiss;
        }
    }

    private void Update()
    {
        if(m_TutorialPopup != null && m_SpriteText != null)
        {
            SetTimeString(m_TutorialPopup.GetElapsedTime());
        }
    }

    private void SetTimeString(float Seconds)
    {
        if(m_CountDown)
        {
            // Counting down shows the remaining time, e.g. a max of 10 with 3.4 elapsed gives 6.6.
            Seconds = m_MaxTime - Seconds;
        }
        // The TimeSpan truncates (6.6 gives 6 s), while plain-seconds mode shows the ceiling (7).
        // A negative value returns early and leaves the previous text in place.
        TimeSpan t = new TimeSpan(0, 0, (int)Seconds);
        if(Seconds < 0.0f)
        {
            return;
        }
        Seconds = Mathf.Ceil(Seconds);
        m_SpriteText.Hide(false);
        if(m_OnlySeconds)
        {
            m_SpriteText.Text = string.Format("{0:" + m_FormatString + "}", Seconds);
        }
        else if(!m_ClockDisplay)
        {
            // Only the largest unit is shown, and m_FormatString applies to integer parts. With
            // "F1", 45 s shows ":45.0" and 90 s shows "1.0m". Days ignore the format.
            if (t.TotalMinutes < 1)
            {
                m_SpriteText.Text = string.Format(":{0:" + m_FormatString + "}", t.Seconds);
            }
            else if (t.TotalHours < 1)
            {
                m_SpriteText.Text = string.Format("{0:" + m_FormatString + "}m", t.Minutes);
            }
            else if (t.TotalDays < 1)
            {
                m_SpriteText.Text = string.Format("{0:" + m_FormatString + "}h", t.Hours);
            }
            else
            {
                m_SpriteText.Text = string.Format("{0}d", t.Days);
            }
        }
        else if(m_ClockDisplay)
        {
            // Hours are not shown, so 3725 s gives minutes 2 and seconds 5.
            m_SpriteText.Text = string.Format("{0:" + m_FormatString + "}:{1:" + m_FormatString + "}", t.Minutes, t.Seconds);
        }
    }
}
