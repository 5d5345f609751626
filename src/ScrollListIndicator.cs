/*
 * Pulses a text indicator while the parent scroll list holds more content than its view. The
 * "more" variant shows while the list can still scroll forward; the other shows while it can
 * scroll back. Hidden indicators are set fully transparent.
 */
using UnityEngine;

public class ScrollListIndicator : MonoBehaviour
{
    public bool m_MoreIndicator = true;
    public float m_PulseRate = 6f;

    private float m_WaveVal = 1;
    private UIScrollList m_ScrollList;
    private SpriteText m_Text;
    private bool m_Visible = false;

    private void Awake()
    {
        m_ScrollList = transform.parent.GetComponent<UIScrollList>();
        m_Text = GetComponent<SpriteText>();
        // Random start phase between 0 and 1 radian.
        m_WaveVal = Random.value;
    }

    private void Update()
    {
        // When the content fits, m_Visible keeps its last value.
        if(m_ScrollList.ContentExtents > m_ScrollList.viewableArea.x)
        {
            if(m_MoreIndicator && m_ScrollList.ScrollPosition < 1)
            {
                m_Visible = true;
            }
            else if(!m_MoreIndicator && m_ScrollList.ScrollPosition > 0)
            {
                m_Visible = true;
            }
            else
            {
                m_Visible = false;
            }

        }

        if(m_Visible)
        {
            Color newColor = m_Text.color;
            // Maps the sine from -1..1 to an alpha of 0..1.
            newColor.a = (Mathf.Sin(m_WaveVal) + 1)/2;
            m_Text.SetColor(newColor);
        }
        else
        {
            Color newColor = m_Text.color;
            newColor.a = 0;
            // Skips SetColor when the text is already transparent.
            if(newColor != m_Text.color)
            {
                m_Text.SetColor(newColor);
            }
        }

        m_WaveVal += Time.deltaTime*m_PulseRate;
    }
}
