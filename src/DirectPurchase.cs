/*
 * On press, broadcasts PurchaseDialog to all listeners with m_OptionID and the IGC currency, both
 * passed by ref.
 */
using UnityEngine;

public class DirectPurchase : MonoBehaviour
{
    public int m_OptionID;

    public void OnPress()
    {
        PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.IGC;

        Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners(
            "PurchaseDialog", ref this.m_OptionID, ref currency);
    }
}
