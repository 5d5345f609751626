using UnityEngine;

/// <summary>
/// This component allow us to find whether any rune slot is empty.
/// This is largely used when we want to determine whether we can equip new trait or whether we should be prompted 
/// for upgrading trait first.
/// </summary>
public class RuneSlotListener: MonoBehaviour
{
	public void OnEnable()
	{
		Messenger<bool>.AddListener(this.gameObject, MsgKeys.GetIsAnyRuneSlotEmpty, GetIsAnyRuneSlotEmpty);
	}

	public void OnDisable()
	{
		Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.GetIsAnyRuneSlotEmpty, GetIsAnyRuneSlotEmpty);
	}

	/// <summary>
	/// Get whether any rune slot is empty.
	/// </summary>
	/// <param name="isAnyRuneSlotEmpty">True if at least one of the rune slots is empty, False otherwise.</param>
	private void GetIsAnyRuneSlotEmpty (ref bool isAnyRuneSlotEmpty)
	{
		// Slots are searched on every request. Inactive children are not included by default, so
		// hidden slots never count as empty.
		var runeSlots = gameObject.GetComponentsInChildren<PanelTechSlot>();
		// With no slots found, the answer stays false.
		isAnyRuneSlotEmpty = false;
		
		foreach (var rune in runeSlots)
		{
			if (rune.IsEmpty())
			{
				isAnyRuneSlotEmpty = true;
				break;
			}
		}
	}
}
