/*
 * Puts translated text and locale overrides on a control and its SpriteText children. It reapplies
 * them on each LocaleChanged broadcast received while the object is enabled. ApplyLocalization
 * picks a LocaleOverrides entry, then hands off to a button, radio-button or sprite-text path.
 * Unless m_Dynamic is set, that path replaces the text with LocalizationManager.Translate output.
 */
using System;
using UnityEngine;
using ENDGames.Localization;

public class Localized : MonoBehaviour {

	public bool m_DoNotLocalize = false;		// Do not apply locale to this control
	/// <summary>
	/// Dynamic controls get only the override applied; their text is left untouched here.
	/// </summary>
	public bool m_Dynamic = false;
	public string m_LocalizationStringCode = string.Empty;// Shared Localized String Code (Per control or per dynamic LocalizationString)
    public LocaleOverrides[] m_LocaleOverrides;
    private LocaleOverrides m_CurrentOverride;
	
    /// <summary>
    /// Runs once. Re-enabling the object does not reapply, so a locale change made while it was
    /// disabled is seen only at the next broadcast.
    /// </summary>
    void Start()
    {
		ApplyLocalization();
    }

	void OnEnable()
	{
		Messenger<Locale>.AddListener(gameObject, "LocaleChanged", OnLocaleChanged);
	}

	void OnDisable()
	{
		Messenger<Locale>.RemoveListener(gameObject, "LocaleChanged", OnLocaleChanged);
	}

    public void ApplyLocalization()
    {
        if(m_DoNotLocalize)
		{
			return;
		}
        // The global override is the default, and an entry in this component's list for the
        // current locale replaces it.
        m_CurrentOverride = LocalizationManager.s_CurrentOverride;
        {
            int index = 0, length = this.m_LocaleOverrides.Length;
            for(; index < length; ++index)
            {
                if(this.m_LocaleOverrides[index].m_Locale == LocalizationManager.CurrentLocale)
                {
                    this.m_CurrentOverride = this.m_LocaleOverrides[index];
                    break;
                }
            }
        }
		// Dynamic controls may have no key, because their text is never translated here.
		if(!m_Dynamic && string.IsNullOrEmpty(m_LocalizationStringCode))
		{
			if(LocalizationManager.s_LogErrors)
			{
				UnityEngine.Debug.LogWarning(this.gameObject.name + " Localized component is missing a key string.");
			}
			return;
		}
		
		// Checked in this order and only the first match is handled, so a button's label sprites
		// go through the button path.
		UIButton btn = GetComponent<UIButton>();
		if(null != btn)
		{
			ApplyLocalizationToButton(btn);
			return;
		}
		
		UIRadioBtn rbtn = GetComponent<UIRadioBtn>();
		if(null != rbtn)
		{
			ApplyLocalizationToRadioButton(rbtn);
			return;
		}
		
		SpriteText spr = GetComponent<SpriteText>();
		if(null != spr)
		{
			ApplyLocalizationToSpriteText(spr);
			return;
		}
			
		// With none of those components present, every SpriteText below gets this one key, except
		// those whose own Localized is marked do-not-localize.
		if(transform.childCount <= 0)
		{
			return;
		}
		SpriteText[] sprites = GetComponentsInChildren<SpriteText>();
		foreach(SpriteText sprite in sprites)
		{
			Localized loc = sprite.gameObject.GetComponent<Localized>();
			if(null == loc || !loc.m_DoNotLocalize)
			{
				ApplyLocalizationToSpriteText(sprite);
			}
		}
    }
	private void ApplyLocalizationToSpriteText(SpriteText Target)
	{
		if(!(null != Target))
		{
			 return;
		}
		
		if(this.m_CurrentOverride != null)
        {
            this.m_CurrentOverride.ApplyOverrides(Target);
        }
		
		if(m_Dynamic)
		{
			return;
		}

        string localizedStr = LocalizationManager.Translate(m_LocalizationStringCode);
		// Empty means neither table had a translation, so the existing text is kept.
		if(!string.IsNullOrEmpty(localizedStr))
		{
			Utilities.UpdateTextOnParentAndChildren(Target, localizedStr);
		}
	}
	
	private void ApplyLocalizationToButton(UIButton Target)
	{
		if(!(null != Target))
		{
			 return;
		}

        ApplyOverridesToChildren(Target.gameObject);

		if(m_Dynamic)
		{
			return;
		}

		string localizedStr = null;
		if(null != Target.stateLabels)
		{
			for(int i = 0; i < Target.stateLabels.Length; ++i)
			{
				if(Target.stateLabels[i].Length > 0)
				{
					// Each non-empty state label is treated as a key in its own right, with this
					// component's key as the root for the ["] placeholder.
					localizedStr = LocalizationManager.Translate(Target.stateLabels[i], this.m_LocalizationStringCode);
					if(!String.IsNullOrEmpty(localizedStr))
					{
						Target.stateLabels[i] = localizedStr;
					}
				}
			}
		}
		
		localizedStr = LocalizationManager.Translate(this.m_LocalizationStringCode);
		if(!String.IsNullOrEmpty(localizedStr) && Target.Text != localizedStr)
		{
			Target.Text = localizedStr;
		}
	}
	private void ApplyLocalizationToRadioButton(UIRadioBtn Target)
	{
		if(!(null != Target))
		{
			 return;
		}

        ApplyOverridesToChildren(Target.gameObject);

		if(m_Dynamic)
		{
			return;
		}

		string localizedStr = null;
		if(null != Target.stateLabels)
		{
			for(int i = 0; i < Target.stateLabels.Length; ++i)
			{
				if(Target.stateLabels[i].Length > 0)
				{
					localizedStr = LocalizationManager.Translate(Target.stateLabels[i], this.m_LocalizationStringCode);
					if(!String.IsNullOrEmpty(localizedStr))
					{
						Target.stateLabels[i] = localizedStr;
					}
				}
			}
		}
		
		localizedStr = LocalizationManager.Translate(this.m_LocalizationStringCode);
		if(!String.IsNullOrEmpty(localizedStr) && Target.Text != localizedStr)
		{
			Target.Text = localizedStr;
		}
	}

    private void ApplyOverridesToChildren(GameObject Target)
    {
        // With no override selected, the child sprites are left as they are.
        if(this.m_CurrentOverride == null)
        {
            return;
        }
        SpriteText[] sprites= Target.GetComponentsInChildren<SpriteText>();
		foreach(SpriteText sprite in sprites)
		{
			Localized loc = sprite.gameObject.GetComponent<Localized>();
            if(null == loc || !loc.m_DoNotLocalize)
            {
                this.m_CurrentOverride.ApplyOverrides(sprite);
            }
        }

    }
	protected void OnLocaleChanged(ref Locale NewLocaleCode)
	{
		ApplyLocalization();
	}
}
