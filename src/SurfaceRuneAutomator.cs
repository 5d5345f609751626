using System;
using System.Collections.Generic;
using UnityEngine;
using ENDGames.Localization;

/// <summary>
/// Pre-fills the three combiner slots and the result slot with a random rune the user holds at
/// least three free copies of, then shows the panel.
/// </summary>
public class SurfaceRuneAutomator : MonoBehaviour
{
	public SpriteText m_descriptionBefore;
	public SpriteText m_descriptionAfter;	//Either combined result, or rune result
	
	public PanelTechSlot m_slot1;
	public PanelTechSlot m_slot2;
	public PanelTechSlot m_slot3;
	
	public PanelTechSlot m_result;
	
	private int m_combinableRuneOptionID = -1;
	
    public void OnEnable()
    {
        Messenger.AddListener(this.gameObject, "AttemptAutoPopulateRuneCombiner", AttemptAutoPopulateRuneCombiner);
    }

    public void OnDisable()
    {
		Messenger.RemoveListener(this.gameObject, "AttemptAutoPopulateRuneCombiner", AttemptAutoPopulateRuneCombiner);
    }
	
	
    /// <summary>
    /// At least one rune slot is empty, we can't autopopulate
    /// </summary>
    private bool HasEmptyRuneSlots()
	{
		bool isAnySlotEmpty = false;
        Messenger<bool>.BroadcastToAllListeners("GetIsAnyRuneSlotEmpty", ref isAnySlotEmpty);
		return isAnySlotEmpty;
	}
	
    /// <summary>
    /// Has possibly instantly combineable runes.
    /// </summary>
	private bool HasCombineableRunes(out int combinableOptionID)
	{
		bool hasCombinableRunes = false;
		combinableOptionID = -1;
		
		string techType = "tech";
		Dictionary<int, QuavaVoAPIModels.Option> dictAllTech = null;
        // A listener fills the dictionary by ref. If none answers it stays null and no rune
        // qualifies.
        Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref techType, ref dictAllTech);
		if (dictAllTech != null)
		{
			List<int> hasNextList = new List<int>();	//Rune options that can be combined
			//Iterate through our tech option values.
			foreach (QuavaVoAPIModels.Option oItem in dictAllTech.Values)
			{
				bool isASeed = false;
				
				// To be a "Rune", the option must have a next field in it.
				foreach (KeyValuePair<string, string> pair in oItem.Extras)
	            {
    	            // This is a substring match, so any key containing "next" marks a rune.
    	            if (pair.Key.Contains("next"))
					{
						isASeed = true;
						break;
					}
				}
				
				// Only seeds, runes have a next field.
				if (isASeed)
				{
					int numberLocallyUsed = 0; 
					Messenger<int, int>.BroadcastToAllListeners("GetUsedTechCount", ref oItem.OptionID, ref numberLocallyUsed);
					
					// Runes can be "drained" while applied on top of pets, need at least three still available
					if (oItem.UserValues != null && (oItem.UserValues.Count - numberLocallyUsed >= 3))
					{
						hasNextList.Add(oItem.OptionID);
					}
				}
			}
			
			if (hasNextList.Count > 0)
			{
				// The integer Random.Range excludes its upper bound, giving an index from 0 to
				// Count-1. Each call may pick a different rune.
				combinableOptionID = hasNextList[ UnityEngine.Random.Range(0, hasNextList.Count) ];
				hasCombinableRunes = true;
			}
		}
		return hasCombinableRunes;
	}
	
	
    /// <summary>
    /// Attempts to attempt to perform a one time combine if there ARE any seeds
    /// like this only, and then show the panel.
    /// </summary>
	private void AttemptAutoPopulateRuneCombiner()
	{
		bool isRuneCombineOperationInProgress = false;
		Messenger<bool>.BroadcastToAllListeners( "GetActiveCombineInProgress", ref isRuneCombineOperationInProgress );
		
		// Something is in the combline slots, already in mid combine. Do not auto populate.
		if (isRuneCombineOperationInProgress || !HasCombineableRunes(out m_combinableRuneOptionID))
		{
			return;
		}
		
		//Setup the display.
		int firstAddRune = -100;
		int secondAddRune = -101;
		int thirdAddRune = -102;
		int resultRune = -103;

		// Use a singe rune to slot it in
		m_slot1.OnSocketTechSuccessful(ref m_combinableRuneOptionID, ref firstAddRune);
		m_slot2.OnSocketTechSuccessful(ref m_combinableRuneOptionID, ref secondAddRune);
		m_slot3.OnSocketTechSuccessful(ref m_combinableRuneOptionID, ref thirdAddRune);
		
        QuavaVoAPIModels.Option oOption = null;
        if (EndGamesAPIUtilities.GetOption(m_combinableRuneOptionID, out oOption, Locale.xx))
        {
            // The OptionID of the combined rune.
			int fullRuneOptionID = -1;

            // Setup the first text box, with the option's description.
            m_descriptionBefore.Text = oOption.Description;

            // Setup the second text box, with the next option's description.
            foreach (KeyValuePair<string, string> pair in oOption.Extras)
            {
                // We only need the one rune
                if (!pair.Key.Contains("next"))
                {
                    continue;
                }

                // The part after the first '@' is read as the combined rune's ID, so "next@42"
                // gives 42. Keys without '@' or with a non-numeric ID are skipped.
                string[] chopValue = pair.Key.Split('@');

                // Convert string to int.
                if (chopValue.Length > 1 && int.TryParse(chopValue[1], out fullRuneOptionID))
                {
                    // Reassigning oOption does not affect the loop, which already holds the
                    // enumerator of the original Extras.
                    if (EndGamesAPIUtilities.GetOption(fullRuneOptionID, out oOption, Locale.xx))
                    {
                        m_descriptionAfter.Text = oOption.Description;
                    }

					// Slot in the final rune
					m_result.OnSocketTechSuccessful(ref fullRuneOptionID, ref resultRune);
                }
            }//	end foreach
        }//	end get option
		
		ShowPanel();
	}

    /// <summary>
    /// Determines whether this instance is OK to display based on combinable runes.
    /// </summary>
    /// <returns>
    /// <c>true</c> if this instance can show the specified panel; otherwise, <c>false</c>.
    /// </returns>
    private bool CanShowPanel()
    {
		int unused;
		return HasCombineableRunes(out unused);
    }

    /// <summary>
    /// Method called when we want to show.
    /// </summary>
    private void ShowPanel()
    {
		//Can not show because nothing eligible
        UIPanel panel = this.GetComponent<UIPanel>();
        // CanShowPanel runs a fresh random pick and discards it. It only checks that some rune
        // still qualifies.
        if (panel && CanShowPanel())
        {
			panel.BringIn();
        }
    } // ShowPanel()

    /// <summary>
    /// Request for the panel to be hidden.
    /// </summary>
    private void HidePanel()
    {
        UIPanel panel = this.GetComponent<UIPanel>();
        if (panel)
        {
            panel.Dismiss();
        }
    }
	
	private void ConfirmCombineBtnPressed()
	{
		HidePanel();
		// -1 means no rune was chosen.
		if(m_combinableRuneOptionID != -1)
		{
			Messenger<int>.BroadcastToAllListeners( "AutoPopulateRuneCombiner", ref m_combinableRuneOptionID );
		}
	}
}
