using UnityEngine;

/// <summary>
/// The rest of Utilities: drag and drop of EZ GUI controls.
/// </summary>
public static partial class Utilities
{
	/// <summary>
	/// Ends a drag at once, without the animation back: the dragged object drops nowhere and
	/// stays where it started.
	/// </summary>
	public static void CancelDragInstant(IUIObject dragObj)
	{
		if (null != dragObj)
		{
			dragObj.DropTarget = null;
		}
	}
}
