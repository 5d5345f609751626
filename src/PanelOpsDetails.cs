using UnityEngine;

public class PanelOpsDetails : PanelUtility
{
	//make these sublcasses a presistent container
	public SpriteText textName;	
	public SpriteText textDescription;	
	public SpriteText textCooldown;
	public SpriteText textDuration;

	private bool objIsEnabled = false;
	private bool panelActive = false;
	public override void OnEnable()
	{
		// The guard keeps base.OnEnable and the listener registration to once per real enable.
		// OnDisable undoes them only after that.
		if (!objIsEnabled) { //the object's not actually enabled - it just got transitioned on and off again
			objIsEnabled = true;
			base.OnEnable();
			Messenger<PerkListUI.SPerkInfo>.AddListener(gameObject, "MouseOverOps", OnMouseOverOps);
		}
	}
	
	public override void OnDisable()
	{
		if (objIsEnabled) { //the object's not actually disabled - it just got transitioned on and off again
			objIsEnabled = false;
			base.OnDisable();		
			Messenger<PerkListUI.SPerkInfo>.RemoveListener(gameObject, "MouseOverOps", OnMouseOverOps);
		}
	}
	
	public override void Start()
	{
		base.Start();
		// Fills the text from perk index 0 at start. A null result leaves the fields as they are.
		int zero = 0;
		PerkListUI.SPerkInfo ops = null;
		Messenger<int, PerkListUI.SPerkInfo>.BroadcastToAllListeners("GetPerkInfoFromIndex", ref zero, ref ops);
		if (null != ops) {
			UpdateFromPerk(ops);
		}
	}
	
	public void OnMouseOverOps(ref PerkListUI.SPerkInfo op)
	{
		if (null != op) {
			UpdateFromPerk(op);
			//bring in if we're going from null to game object
			if (!panelActive) {
				BringIn();
				panelActive = true;
			}
		} else {
			if (panelActive) { //bring it out if we're going from game object to null
				Dismiss();
				panelActive = false;
			}
		}
	}
	
	protected void UpdateFromPerk (PerkListUI.SPerkInfo op) {
		Utilities.UpdateTextOnParentAndChildren(textName,op.option.Name);
		Utilities.UpdateTextOnParentAndChildren(textDescription,op.option.Description);
		Utilities.UpdateTextOnParentAndChildren(textCooldown,op.cooldown.ToString());
		Utilities.UpdateTextOnParentAndChildren(textDuration,GetDuration(op));
	}
	
	protected string GetDuration(PerkListUI.SPerkInfo op)
	{
		// A duration of 0 or less shows the translated "Misc_NA" text.
		return (op.duration > 0) ? op.duration.ToString() : LocalizationManager.Translate("Misc_NA");
	}
}
