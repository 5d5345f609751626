/*
 * Declares inspector-assigned widgets for a ship's name, role, abilities and stats; Awake runs
 * base setup and then logs an error.
 */
using UnityEngine;

public class PanelShipDetails : PanelUtility 
{
    public PanelShipThumbnail.Type _type;

	public SpriteText textName;
	public SpriteText textDescription;
	public SpriteText textRole;
	public PackedSprite iconShip;
	
	public SpriteText[] textAbilityName = new SpriteText[2];
	public SpriteText[] textAbilityDescription = new SpriteText[2];
	public PackedSprite[] iconAbility = new PackedSprite[2];
	
	public UIProgressBar PB_Stat1;
	public UIProgressBar PB_Stat2;
	public UIProgressBar PB_Stat3;
	public UIProgressBar PB_Stat4;
	public UIProgressBar PB_Stat5;
	
	public bool beginFaded = true;
	public float MaxProgressBarValue = 100f;

	public override void Awake()
	{
		base.Awake();

        // The error is logged every time an instance wakes, after base setup, so any scene still
        // using this panel reports it.
        Debug.LogError("PanelShipDetails is now obsolete!  Please don't use it!");
	}
   
}
