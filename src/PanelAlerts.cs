/*
 * Shows one alert, choosing its friendly or enemy version from the local team. SetAlert asks for
 * the local team by message, stores the alert, and updates the text. It then plays the display
 * effect and the matching friendly or enemy audio, and shows the positive or negative objects. An
 * alert counts as friendly when its teamID equals the local team or is -1. Objects are shown or
 * hidden by enabling their renderers, not by activating them.
 */
using UnityEngine;

public class PanelAlerts : PanelUtility
{
    /// <summary>
    /// Stays -1 until SetAlert fills it, which it does again on every call.
    /// </summary>
    private int localTeam = -1;
    public GameObject[] positiveObjects;
    public GameObject[] negativeObjects;
    public SpriteText[] displayText;

    private Alert currentAlert;

    public void SetAlert(Alert NewAlert)
    {
        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref localTeam);

        currentAlert = NewAlert;        
        // Runs after currentAlert and localTeam are set, because RefreshControls reads both.
        RefreshControls();
       
      

        BasicEffect.PlayEffect(gameObject, currentAlert.displayEffect);
        

        if (currentAlert.teamID == localTeam || currentAlert.teamID == -1)
        {
            if (null != currentAlert.audioEffectFriendly)
            {
                BasicEffect.PlayEffect(gameObject, currentAlert.audioEffectFriendly);
            }
            ShowObjects(currentAlert.isPositiveForTeam);
        }
        else
        {
            if (null != currentAlert.audioEffectEnemy)
            {
                BasicEffect.PlayEffect(gameObject, currentAlert.audioEffectEnemy);
            }
            // The meaning flips for the enemy: an alert that is positive for its own team shows
            // the negative objects here.
            ShowObjects(!currentAlert.isPositiveForTeam);
        }
    }

    public void RefreshControls()
    {
        foreach (SpriteText text in displayText)
        {
            if (text == null)
                continue;

            string contentText = currentAlert.EnemyText;
            if (currentAlert.teamID == localTeam || currentAlert.teamID == -1)
            {
                contentText = currentAlert.FriendlyText;
            }
            // Text that already matches is not rewritten.
            if (text.Text != contentText)
            {
                Utilities.UpdateTextOnParentAndChildren(text, contentText, false);
            }

        }
    }

    protected void ShowObjects(bool positive)
    {
        foreach (GameObject obj in positiveObjects)
        {
            SetRenderRecursively(obj, positive);           
        }
        foreach (GameObject obj in negativeObjects)
        {
            SetRenderRecursively(obj,!positive);            
        }
    }
    protected void SetRenderRecursively(GameObject obj, bool enabled)
    {
        // Passing true also reaches renderers under inactive children.
        Component[] renderers = obj.GetComponentsInChildren(typeof(Renderer), true);  
        foreach(Renderer rend   in renderers)
        {
            rend.enabled = enabled;
        }
    }
}
