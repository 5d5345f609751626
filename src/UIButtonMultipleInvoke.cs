/*
 * A button that, after base input handling, calls each entry's named method with Unity's delayed
 * Invoke when the pointer event matches that entry's trigger.
 */
using UnityEngine;

public class UIButtonMultipleInvoke : UIButton
{
	[System.Serializable]
	public class InvokeStruct
	{
		public MonoBehaviour Behavior;
		public string Method;
		public POINTER_INFO.INPUT_EVENT whenToInvoke;
		public float Delay;
	}
	
	public InvokeStruct[] m_InvokeActions;
	
	public override void OnInput( ref POINTER_INFO ptr )
	{
		base.OnInput (ref ptr);
		
		// Deleted, disabled or hidden buttons still pass input to the base class but fire no
		// actions.
		if (deleted || m_controlIsEnabled == false || IsHidden() == true)
			return;
		
		foreach (InvokeStruct action in m_InvokeActions)
		{
			if (ptr.evt == action.whenToInvoke && action.Behavior != null)
			{
				action.Behavior.Invoke(action.Method, action.Delay);
			}
		}
	}
}
