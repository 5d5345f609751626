/*
 * Keeps a tooltip-mode flag that each detail-button press flips, and answers
 * GetIsInShowTooltipMode queries by writing that flag into the caller's ref argument.
 */
using UnityEngine;

public class PanelHUDLoadouts : MonoBehaviour
{
   bool m_InShowTooltipMode = false;

   void Start()
   {
   }

   void OnEnable()
   {
      Messenger<bool>.AddListener(gameObject, "GetIsInShowTooltipMode", OnIsInShowTooltipMode);
   }

   void OnDisable()
   {
      Messenger<bool>.RemoveListener(gameObject, "GetIsInShowTooltipMode", OnIsInShowTooltipMode);
   }

   void OnDetailButtonPressed()
   {
      m_InShowTooltipMode = !m_InShowTooltipMode;
   }

   void OnIsInShowTooltipMode(ref bool isShowing)
   {
      isShowing = m_InShowTooltipMode;
   }
}
