using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// The rest of Utilities: EZ GUI hierarchy helpers. Each works on the object and all of its
/// children; "ButtonsSpritesAndText" means every sprite (buttons are sprites too) and every text.
/// </summary>
public static partial class Utilities
{
	#region Text
	/// <summary>
	/// Sets the text of every SpriteText on the object and its children. With includeInactive
	/// false, texts under inactive objects keep theirs.
	/// </summary>
	public static void UpdateTextOnParentAndChildren(GameObject gameObject, string text, bool includeInactive = true)
	{
		if (null == gameObject)
		{
			return;
		}
		foreach (SpriteText spriteText in gameObject.GetComponentsInChildren<SpriteText>(includeInactive))
		{
			spriteText.Text = text;
		}
	}

	public static void UpdateTextOnParentAndChildren(Component component, string text, bool includeInactive = true)
	{
		if (null != component)
		{
			UpdateTextOnParentAndChildren(component.gameObject, text, includeInactive);
		}
	}

	public static void UpdateCharacterSizeOnParentAndChildren(GameObject gameObject, float characterSize)
	{
		if (null == gameObject)
		{
			return;
		}
		foreach (SpriteText spriteText in gameObject.GetComponentsInChildren<SpriteText>(true))
		{
			spriteText.SetCharacterSize(characterSize);
		}
	}

	public static void UpdateCharacterSizeOnParentAndChildren(Component component, float characterSize)
	{
		if (null != component)
		{
			UpdateCharacterSizeOnParentAndChildren(component.gameObject, characterSize);
		}
	}

	/// <summary>
	/// A colour as the 8 hex digits (RRGGBBAA) of a SpriteText colour tag.
	/// </summary>
	public static string ColorToHex(Color color)
	{
		Color32 c = color;
		return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
	}

	/// <summary>
	/// Web text (news, ship lore) for a SpriteText: line and paragraph breaks become new lines,
	/// font colours become colour tags, other tags go and entities are decoded.
	/// </summary>
	public static string ConvertHtmlForSpriteText(string html)
	{
		if (string.IsNullOrEmpty(html))
		{
			return string.Empty;
		}
		string text = Regex.Replace(html, @"\r?\n", " ");
		text = Regex.Replace(text, @"<\s*br\s*/?\s*>", "\n", RegexOptions.IgnoreCase);
		text = Regex.Replace(text, @"<\s*/\s*p\s*>", "\n\n", RegexOptions.IgnoreCase);
		text = Regex.Replace(text, @"<\s*li[^>]*>", "\n- ", RegexOptions.IgnoreCase);
		text = Regex.Replace(text, "<\\s*font[^>]*color\\s*=\\s*[\"']?#([0-9a-fA-F]{6})[\"']?[^>]*>", "[#${1}FF]", RegexOptions.IgnoreCase);
		text = Regex.Replace(text, @"<\s*/\s*font\s*>", "[#FFFFFFFF]", RegexOptions.IgnoreCase);
		text = Regex.Replace(text, @"<[^>]*>", string.Empty);
		return System.Net.WebUtility.HtmlDecode(text).Trim();
	}
	#endregion

	#region Hiding
	/// <summary>
	/// Hides (or shows) everything under the object: EZ GUI sprites, controls and texts, and the
	/// renderers of anything else (models, effects).
	/// </summary>
	public static void HideAllRecursively(this GameObject gameObject, bool hide = true)
	{
		if (null == gameObject)
		{
			return;
		}
		HideParentAndChildrenButtonsSpritesAndText(gameObject, hide);
		foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>(true))
		{
			renderer.enabled = !hide;
		}
	}

	public static void HideParentAndChildrenButtonsSpritesAndText(GameObject gameObject, bool hide = true)
	{
		if (null == gameObject)
		{
			return;
		}
		foreach (SpriteRoot sprite in gameObject.GetComponentsInChildren<SpriteRoot>(true))
		{
			sprite.Hide(hide);
		}
		foreach (SpriteText spriteText in gameObject.GetComponentsInChildren<SpriteText>(true))
		{
			spriteText.Hide(hide);
		}
	}
	#endregion

	#region Colour and alpha
	public static void SetAlphaOnParentAndChildrenButtonsSpritesAndText(GameObject gameObject, float alpha)
	{
		SetAlphaOnSprites(gameObject, alpha, true);
		SetAlphaOnText(gameObject, alpha, true);
	}

	public static void SetAlphaOnParentAndChildrenText(GameObject gameObject, float alpha)
	{
		SetAlphaOnText(gameObject, alpha, true);
	}

	/// <summary>
	/// Puts the objects where a fade transition ends: the alpha of each sprite's colour is set
	/// at once. With includeInactive false, objects under inactive parents are left alone.
	/// </summary>
	public static void SetTransitionAlphaOnParentAndChildrenButtonsAndSprites(GameObject gameObject, float alpha, bool includeInactive = true)
	{
		SetAlphaOnSprites(gameObject, alpha, includeInactive);
	}

	public static void SetTransitionAlphaOnParentAndChildrenText(GameObject gameObject, float alpha, bool includeInactive = true)
	{
		SetAlphaOnText(gameObject, alpha, includeInactive);
	}

	public static void SetTransitionAlphaOnParentAndChildrenButtonsSpritesAndText(this GameObject gameObject, float alpha, bool includeInactive = true)
	{
		SetAlphaOnSprites(gameObject, alpha, includeInactive);
		SetAlphaOnText(gameObject, alpha, includeInactive);
	}

	public static void SetColorOnParentAndChildrenButtonsSpritesAndText(GameObject gameObject, Color color)
	{
		if (null == gameObject)
		{
			return;
		}
		foreach (SpriteRoot sprite in gameObject.GetComponentsInChildren<SpriteRoot>(true))
		{
			sprite.SetColor(color);
		}
		foreach (SpriteText spriteText in gameObject.GetComponentsInChildren<SpriteText>(true))
		{
			spriteText.SetColor(color);
		}
	}

	private static void SetAlphaOnSprites(GameObject gameObject, float alpha, bool includeInactive)
	{
		if (null == gameObject)
		{
			return;
		}
		foreach (SpriteRoot sprite in gameObject.GetComponentsInChildren<SpriteRoot>(includeInactive))
		{
			Color c = sprite.color;
			c.a = alpha;
			sprite.SetColor(c);
		}
	}

	private static void SetAlphaOnText(GameObject gameObject, float alpha, bool includeInactive)
	{
		if (null == gameObject)
		{
			return;
		}
		foreach (SpriteText spriteText in gameObject.GetComponentsInChildren<SpriteText>(includeInactive))
		{
			Color c = spriteText.Color;
			c.a = alpha;
			spriteText.SetColor(c);
		}
	}
	#endregion

	#region Controls
	/// <summary>
	/// Enables (or disables) every EZ GUI control under the object.
	/// </summary>
	public static void SetEnabledOnParentAndChildren(GameObject gameObject, bool enabled)
	{
		if (null == gameObject)
		{
			return;
		}
		foreach (Component component in gameObject.GetComponentsInChildren<Component>(true))
		{
			IUIObject control = component as IUIObject;
			if (null != control)
			{
				control.controlIsEnabled = enabled;
			}
		}
	}

	/// <summary>
	/// After children are added or removed: every panel and container from the object up to its
	/// root gathers its children again, so new controls take input and scroll with their list.
	/// </summary>
	public static void ScanChildrenUpward(Transform transform)
	{
		for (Transform t = transform; null != t; t = t.parent)
		{
			foreach (Component component in t.GetComponents<Component>())
			{
				IUIContainer container = component as IUIContainer;
				if (null != container)
				{
					container.ScanChildren();
				}
				UIPanelBase panel = component as UIPanelBase;
				if (null != panel)
				{
					panel.ScanChildren();
				}
			}
		}
	}
	#endregion
}
