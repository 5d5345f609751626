/*
 * Shows frame rate and latency in a SpriteText on the same object and redraws it whenever either
 * value arrives by message. Listeners are added in OnEnable and removed in OnDisable, so a
 * disabled object gets no updates.
 */
using UnityEngine;

public class GamePerformanceText : MonoBehaviour
{
    private string m_OutPutString;
    private SpriteText m_spriteTextOutput = null;
    private float m_FPS = 0.0f;
    private int m_Latency = 0;

    public virtual void OnEnable()
    {
        Messenger<float>.AddListener(gameObject, MsgKeys.UpdateFPS, OnUpdateFPS);
        Messenger<int>.AddListener(gameObject, MsgKeys.UpdateLatency, OnUpdateLatency);
    }

    public virtual void OnDisable()
    {
        Messenger<float>.RemoveListener(gameObject, MsgKeys.UpdateFPS, OnUpdateFPS);
        Messenger<int>.RemoveListener(gameObject, MsgKeys.UpdateLatency, OnUpdateLatency);
    }

    void Start()
    {
        m_spriteTextOutput = GetComponent<SpriteText>();
        UpdateText();
    }

    void OnUpdateFPS(ref float FPS)
    {
        m_FPS = FPS;
        UpdateText();
    }

    void OnUpdateLatency(ref int Latency)
    {
        m_Latency = Latency;
        UpdateText();
    }

    void UpdateText()
    {
        // The cast truncates, so 59.9 is shown as 59.
        int framesPerSeconds = (int)m_FPS;
        m_OutPutString = string.Format("FPS: {0} {1}: {2}",
            framesPerSeconds, LocalizationManager.Translate("UImainmenuassets_FPSXLatencyX"), m_Latency);

        // OnEnable runs before Start, so a message that arrives before Start finds no SpriteText
        // yet and only logs the warning.
        if (m_spriteTextOutput != null)
        {
            m_spriteTextOutput.Text = m_OutPutString;
        }
        else
        {
            Debug.LogWarning("Could not find SpriteText component for FPS and Lantency updates");
        }
    }
}
