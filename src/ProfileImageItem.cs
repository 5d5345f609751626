/*
 * Holds references to a radio button and a web image; it has no behaviour of its own.
 */
using UnityEngine;

public class ProfileImageItem : MonoBehaviour
{
    public UIRadioBtn     m_RadioBtn    = null;
    public WebUIImage     m_Image       = null;
}
