/*
 * On a MobileObjectivePopupRequest message, unless SkipPopup is set, this spawns the
 * MobileMissionUI prefab and copies the objective text from a child SpriteText of this object into
 * the spawned PanelMissionObjective. It then fills the panel's title, stage and act fields,
 * forwards the continue button's target and moves the configured icons into the panel's
 * placeholders. With or without the popup, it then applies each TagList entry's tag to its objects
 * and deactivates its own GameObject. A "TutorialPrevPopupDismissed" message sets those same
 * objects back to "Untagged". Both listeners are added in Awake and removed in OnDestroy.
 */
using System;

public class MobileObjectivePopup : UnityEngine.MonoBehaviour
{
    /// <summary>
    /// When true, no UI is spawned, but the tags are still applied and this object is still
    /// deactivated.
    /// </summary>
    public bool SkipPopup = false;
    /// <summary>
    /// Copied onto the spawned panel's SkipPause field.
    /// </summary>
    public bool SkipInitialPause = false;
    /// <summary>
    /// When non-empty it is translated and shown as the title; when null or empty the title falls
    /// back to the current act's long name.
    /// </summary>
    public string PopupTitle;
    /// <summary>
    /// Name of the child SpriteText whose text becomes the objective; the first match wins, and no
    /// match leaves the text empty.
    /// </summary>
    public string MissionTextObjectName = "Text - Message";
    /// <summary>
    /// Only its scriptWithMethodToInvoke and methodToInvoke are copied, so the panel's button calls
    /// the same method on the same script.
    /// </summary>
    public UIButton MissionContinueButton;
    public UnityEngine.GameObject MobileMissionUI;
    /// <summary>
    /// These icons are moved, not copied: each one is reparented under the matching panel
    /// placeholder.
    /// </summary>
    public UnityEngine.GameObject GiverIcon;
    public UnityEngine.GameObject Other01;
    public UnityEngine.GameObject Other02;
    public UnityEngine.GameObject Other03;
    public UnityEngine.GameObject Other04;
    public UnityEngine.GameObject Other05;
    public TagObjectList[] TagList;

    private UnityEngine.GameObject[] Icons;

    /// <summary>
    /// Holds the most recently spawned UI; each request overwrites it.
    /// </summary>
    private UnityEngine.GameObject MobileUIInstance;

    [System.Serializable]
    public class TagObjectList
    {
        public string TagName = string.Empty;
        public UnityEngine.GameObject[] ObjectsToBeTagged;
    }

    private void Awake()
    {
        // Listeners are registered against this GameObject and removed with the same keys in
        // OnDestroy, so both places must change together if a key changes.
        Messenger.AddListener(gameObject, MsgKeys.MobileObjectivePopupRequest, OnMobileObjectivePopupRequest);
        Messenger.AddListener(gameObject, "TutorialPrevPopupDismissed", OnObjectiveComplete);
    }

    private void OnDestroy()
    {
        Messenger.RemoveListener(gameObject, MsgKeys.MobileObjectivePopupRequest, OnMobileObjectivePopupRequest);
        Messenger.RemoveListener(gameObject, "TutorialPrevPopupDismissed", OnObjectiveComplete); 
    }

    private void OnObjectiveComplete()
    {
        // Needs TagList and each entry's ObjectsToBeTagged to be non-null arrays; only null
        // entries and null objects are skipped.
        for (int J = 0; J < TagList.Length; J++)
        {
            if (TagList[J] == null)
            { continue; }

            for (int K = 0; K < TagList[J].ObjectsToBeTagged.Length; K++)
            {
                if (null != TagList[J].ObjectsToBeTagged[K])
                {
                    // "Untagged" is Unity's default tag, so this clears the tags that
                    // OnMobileObjectivePopupRequest set.
                    TagList[J].ObjectsToBeTagged[K].tag = "Untagged";
                }
            }
        }
    }

    private void OnMobileObjectivePopupRequest()
    {

        if (true != SkipPopup)
        {
            string MissionText = string.Empty;

            // Sent before the new UI is instantiated, so the instance created below does not exist
            // yet when listeners handle it.
            Messenger.BroadcastToAllListeners("DestroyPreviousPanels");

            MobileUIInstance = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(MobileMissionUI, Constants.Infinity, UnityEngine.Quaternion.identity);
            // Searches this object and its active children; GetComponentsInChildren skips inactive
            // components by default, so an inactive text object is never found.
            SpriteText[] SpriteTexts = gameObject.GetComponentsInChildren<SpriteText>();

            //-- Find objective text.
            for (int index = 0; index < SpriteTexts.Length; index++)
            {
                if (SpriteTexts[index].name == MissionTextObjectName)
                {
                    MissionText = SpriteTexts[index].Text;
                    break;
                }
            }

            // If the spawned UI has no PanelMissionObjective, none of the text, button or icon
            // setup runs and ReviewObjectives is not sent, but the tagging and deactivation below
            // still happen.
            PanelMissionObjective MissionPanel = MobileUIInstance.GetComponentInChildren<PanelMissionObjective>();
            if (null != MissionPanel)
            {
                //-- Set the mission panel objective text.
                MissionPanel.SkipPause = SkipInitialPause;

                if (null != MissionPanel.MissionTextObjectText)
                {
                    MissionPanel.MissionTextObjectText.Text = MissionText;
                }

                //-- Set the mission title:
                //   (1) Use explicitly provided title, if one was provided
                //   (2) Fallback on the act's long name
                if (null != MissionPanel.MissionTitleObjectText)
                {
                    if (false == string.IsNullOrEmpty(PopupTitle))
                    {
                        MissionPanel.MissionTitleObjectText.Text = LocalizationManager.Translate(PopupTitle);
                    }
                    else
                    {
                        string ActLongName = string.Empty;
                        // If the act has no option, the title becomes an empty string.
                        QuavaVoAPIModels.Option ActOption = EndGamesAPIUtilities.GetActOption(GlobalSettings.sAdventureAct);
                        if (null != ActOption)
                        {
                            ActLongName = ActOption.LongName;
                        }

                        MissionPanel.MissionTitleObjectText.Text = ActLongName;
                    }
                }

                //-- Set the long name.
                if (null != MissionPanel.MissionStageLongNameText)
                {
                    // PopupTitle goes here only when the panel has no title field; with a title
                    // field present, the title shows PopupTitle and this field shows the stage
                    // long name instead.
                    if ((false == string.IsNullOrEmpty(PopupTitle)) && (null == MissionPanel.MissionTitleObjectText))
                    {
                        MissionPanel.MissionStageLongNameText.Text = LocalizationManager.Translate(PopupTitle);
                    }
                    else
                    {
                        string StageLongName = string.Empty;
                        QuavaVoAPIModels.Option QuestOption = EndGamesAPIUtilities.GetStageOption(GlobalSettings.sAdventureAct, GlobalSettings.sAdventureStage);
                        if (null != QuestOption)
                        {
                            StageLongName = QuestOption.LongName;
                        }

                        MissionPanel.MissionStageLongNameText.Text = StageLongName;
                    }
                }

                //-- Set the act number.
                if (null != MissionPanel.MissionActNumberText)
                {
                    // For act 2, stage 3 this reads "2 - 3".
                    MissionPanel.MissionActNumberText.Text = GlobalSettings.sAdventureAct.ToString() + " - " + GlobalSettings.sAdventureStage.ToString();
                }

                //-- Set the mission title.
                if (null != MissionPanel.MissionStageTitleText)
                {
                    string StageName = string.Empty;
                    QuavaVoAPIModels.Option QuestOption = EndGamesAPIUtilities.GetStageOption(GlobalSettings.sAdventureAct, GlobalSettings.sAdventureStage);
                    if (null != QuestOption)
                    {
                        // Uses the option's Name, whereas the long-name field above uses LongName
                        // from the same lookup.
                        StageName = QuestOption.Name;
                    }

                    MissionPanel.MissionStageTitleText.Text = StageName;
                }

                //-- Set the Mission Continue button's functionality,
                //   so that we tranfer the ongoing mission tutorial popup to the ongoing mission UI button.
                if (null != MissionContinueButton && null != MissionPanel.MissionContinueButton)
                {
                    MissionPanel.MissionContinueButton.scriptWithMethodToInvoke = MissionContinueButton.scriptWithMethodToInvoke;
                    MissionPanel.MissionContinueButton.methodToInvoke = MissionContinueButton.methodToInvoke;
                }

                // Each icon moves only when both it and its placeholder are non-null; a missing
                // one is skipped silently.
                ReassignIcon(GiverIcon, MissionPanel.PlaceholderGiverIcon);
                ReassignIcon(Other01, MissionPanel.PlaceholderOther01);
                ReassignIcon(Other02, MissionPanel.PlaceholderOther02);
                ReassignIcon(Other03, MissionPanel.PlaceholderOther03);
                ReassignIcon(Other04, MissionPanel.PlaceholderOther04);
                ReassignIcon(Other05, MissionPanel.PlaceholderOther05);

                Utilities.ScanChildrenUpward(transform);
                Utilities.ScanChildrenUpward(MobileUIInstance.transform);

                Messenger.BroadcastToAllListeners("ReviewObjectives");
            }
        }

        //-- this goes here instead to ensure the objective is instantiated first before changing the tag
        for (int J = 0; J < TagList.Length; J++)
        {
            if (TagList[J] == null)
            { continue; }

            for (int K = 0; K < TagList[J].ObjectsToBeTagged.Length; K++)
            {
                if (null != TagList[J].ObjectsToBeTagged[K])
                {
                    TagList[J].ObjectsToBeTagged[K].tag = TagList[J].TagName;
                }
            }
        }

        //-- Note: This should be the LAST line of code, after all equality checks and other optionals
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Setting transform.parent keeps the icon's world pose, so the local position, scale and
    /// rotation are reset afterward to place it exactly on the placeholder.
    /// </summary>
    private void ReassignIcon(UnityEngine.GameObject icon, UnityEngine.GameObject newPlaceholder)
    {
        if (null != icon && null != newPlaceholder)
        {
            icon.transform.parent = newPlaceholder.transform;
            icon.transform.localPosition = UnityEngine.Vector3.zero;
            icon.transform.localScale = UnityEngine.Vector3.one;
            icon.transform.localRotation = UnityEngine.Quaternion.identity;

            Utilities.HideAllRecursively(icon, false);
        }
    }
}
