/*
 * Purchase confirmation dialog. Start points both buttons at this component's UserCancel and
 * UserAccept. ShowDialog fills in the cost and title, shows one currency icon and brings the panel
 * in. The player's answer is sent as a bool to m_CallbackMethod on m_CallbackObject.
 */
using UnityEngine;

public class ConfirmPurchase : MonoBehaviour
{
    public SpriteText m_Cost;
    public SpriteText m_Item;
    public PackedSprite m_BangPic;
    public PackedSprite m_CreditsPic;
    public GameObject m_CallbackObject;
    public string m_CallbackMethod;
    public UIButton m_CancelButton;
    public UIButton m_AcceptButton;

    private void Start()
    {
        m_CancelButton.scriptWithMethodToInvoke = this;
        m_AcceptButton.scriptWithMethodToInvoke = this;
        m_CancelButton.methodToInvoke = "UserCancel";
        m_AcceptButton.methodToInvoke = "UserAccept";
    }

    public void ShowDialog(string Cost, string Title, bool Bang)
    {
        m_Cost.Text = Cost;
        m_Item.Text = Title;
        // Bang picks which icon is shown. The other icon is hidden, and CalcSize is called on the
        // visible one after it is unhidden.
        if(Bang)
        {
            m_CreditsPic.Hide(true);
            m_BangPic.Hide(false);
            m_BangPic.CalcSize();
        }
        else
        {
            m_BangPic.Hide(true);
            m_CreditsPic.Hide(false);
            m_CreditsPic.CalcSize();
        }
        UIPanel uiPanel = GetComponent<UIPanel>();
        uiPanel.BringIn();
    }

    public void UserCancel()
    {
        // The callback gets false for cancel and true for accept.
        m_CallbackObject.SendMessage(m_CallbackMethod, false);
    }

    public void UserAccept()
    {
        m_CallbackObject.SendMessage(m_CallbackMethod, true);
    }
}
