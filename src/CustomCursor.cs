/*
 * Draws a texture at the mouse position during OnGUI in place of the system cursor. It does not
 * draw when no texture is set, when running in the editor with m_DisableInEditor set, or after an
 * "EnableCustomCursor" message turns it off. With m_Persistent set, the first such instance is
 * detached and kept across scene loads, and any later persistent instance destroys its own
 * GameObject.
 */
using UnityEngine;

public class CustomCursor : MonoBehaviour
{
    public Texture2D m_CursorImage;

    public bool m_DisableInEditor = true;

    public int m_CursorWidth;

    public int m_CursorHeight;

    public bool m_Persistent;

    /// <summary>
    /// Static, so all instances share it; once set, it stays set for the rest of the run.
    /// </summary>
    private static bool m_Init;

    private bool m_focus = true;

    private bool m_CustomEnabled = true;

    private bool m_enabled;

    private void Awake()
    {
        if (!m_Persistent)
        {
            return;
        }
        if (!m_Init)
        {
            base.transform.parent = null;
            Object.DontDestroyOnLoad(base.gameObject);
            m_Init = true;
        }
        else
        {
            Object.DestroyImmediate(base.gameObject);
        }
    }

    private void OnEnable()
    {
        if (!m_enabled)
        {
            m_enabled = true;
            Messenger<bool>.AddListener(base.gameObject, "EnableCustomCursor", OnEnableCustomCursor);
        }
    }

    private void OnDisable()
    {
        if (m_enabled)
        {
            m_enabled = false;
            Messenger<bool>.RemoveListener(base.gameObject, "EnableCustomCursor", OnEnableCustomCursor);
        }
    }

    private void Start()
    {
        UpdateShowCursor();
    }

    private void OnEnableCustomCursor(ref bool enable)
    {
        m_CustomEnabled = enable;
        UpdateShowCursor();
    }

    private void UpdateShowCursor()
    {
        // The system cursor is shown exactly when the custom one is hidden, so only one cursor is
        // visible at a time.
        Cursor.visible = CustomCursorHidden();
    }

    private bool CustomCursorHidden()
    {
        return null == m_CursorImage || (m_DisableInEditor && Application.isEditor) || !m_CustomEnabled;
    }

    private void OnGUI()
    {
        // Nothing is drawn when the pointer is left of the screen or above its top edge.
        if (!(!m_focus || CustomCursorHidden()) && !(Input.mousePosition.x < 0f) && !(Input.mousePosition.y > (float)Screen.height))
        {
            // GUI y runs downward while mouse y runs upward, so y is flipped; on a 1080-pixel-high
            // screen, mouse y 100 draws at 980.
            GUI.DrawTexture(new Rect(Input.mousePosition.x, (float)Screen.height - Input.mousePosition.y, m_CursorWidth, m_CursorHeight), m_CursorImage);
        }
    }
}
