/// <summary>
/// Fills in a boost's name and description when a MouseOverBoost message arrives. A null boost only
/// clears panelActive and leaves the text as it is. The private objIsEnabled flag lets OnEnable and
/// OnDisable act only when the state really changes. This way the listener is added and removed
/// once per enable and disable.
/// </summary>
public class PanelBoostsDetails : PanelUtility
{
	public SpriteText textName;
	public SpriteText textDescription;
	public SpriteText textCooldown;
	public SpriteText textDuration;

	private bool panelActive = false;
	private bool objIsEnabled = false;

	public override void OnEnable()
    {
		if (!objIsEnabled)
        {
			objIsEnabled = true;
            base.OnEnable();
            Messenger<BoostListUI.SBoostInfo>.AddListener(gameObject, "MouseOverBoost", OnMouseOverBoost);
        }
    }
	
    public override void OnDisable()
    {
		if (objIsEnabled)
        {
			objIsEnabled = false;
            base.OnDisable();
            Messenger<BoostListUI.SBoostInfo>.RemoveListener(gameObject, "MouseOverBoost", OnMouseOverBoost);
        }
    }

	public void OnMouseOverBoost(ref BoostListUI.SBoostInfo boost)
	{
		if (boost != null)
		{
			Utilities.UpdateTextOnParentAndChildren(textName, boost.option.Name, false);
			Utilities.UpdateTextOnParentAndChildren(textDescription, boost.option.Description, false);
			
			if (!panelActive)
				panelActive = true;
			
		}
		else
		{
			if (panelActive)
				panelActive = false;
		}
	}
	


}
