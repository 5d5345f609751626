/*
 * A NewItemList panel for boosts won from a chest. A GotBoostsFromChest message with rewards opens
 * the panel, pauses the adventure game and broadcasts the tallied boost ids as ShowItemsUnlocked.
 * OnOKButtonPressed unpauses the game and dismisses the panel. Pausing and unpausing pair across
 * these two methods.
 */
using System.Collections.Generic;
using UnityEngine;

public class PanelBoostFromChest : NewItemList
{
    public override void OnEnable()
    {
        base.OnEnable();
        Messenger<int[]>.AddListener(gameObject, "GotBoostsFromChest", OnGotBoostsFromChest);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        Messenger<int[]>.RemoveListener(gameObject, "GotBoostsFromChest", OnGotBoostsFromChest);
    }
    
    /// <summary>
    /// Only a non-empty reward list opens the panel and pauses the game. Each boost id becomes a
    /// string key counting its listings, so rewards {4, 9, 4} give {"4":2, "9":1}.
    /// </summary>
    private void OnGotBoostsFromChest(ref int[] rewards)
    {
        Dictionary<string, int> itemsUnlocked = new Dictionary<string, int>();

        if (rewards != null && rewards.Length > 0)
        {
            BringIn();
            
            bool pause = true;
			Messenger<bool>.BroadcastToAllListeners("PauseAdventureGame", /*p=*/ ref pause);

            for (int i = 0; i < rewards.Length; i++)
            {
                // Ids become string keys because ShowItemsUnlocked carries a string-keyed
                // dictionary.
                string key = rewards[i].ToString();
                itemsUnlocked[key] = itemsUnlocked.ContainsKey(key) ? itemsUnlocked[key] + 1 : 1;
            }

            if (itemsUnlocked.Count > 0)
            {
                Messenger<Dictionary<string, int>>.BroadcastToAllListeners("ShowItemsUnlocked", ref itemsUnlocked);
            }
        }
    }

    private void OnOKButtonPressed()
    {
        bool pause = false;
        // Sends false, which undoes the pause sent when the panel opened, before the panel closes.
        Messenger<bool>.BroadcastToAllListeners("PauseAdventureGame", /*p=*/ ref pause);
        Dismiss();
    }
}
