/*
 * Per-locale adjustments to a SpriteText, applied only when the active locale matches this entry.
 * Applying sets the font, character size, spacing and line spacing where configured and different,
 * then shifts the text in x and y by the configured offset. Because one entry can be applied to
 * many texts and repeatedly, the offset last applied to each text is kept in a dictionary so only
 * the change is added. OverrideState is the value snapshot used for that record and for change
 * detection.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
public class LocaleOverrides
{
    public SystemLanguage m_Language = SystemLanguage.English;
    public ENDGames.Localization.Locale m_Locale = ENDGames.Localization.Locale.en;
    public Vector3 m_PositionOffset = new Vector3(0f, 0f, 0f);
    public TextAsset m_Font = null;
    public Material m_FontMaterial = null;
    public float m_CharacterSize = 1f;
    public float m_CharacterSpacing = 1f;
    public float m_LineSpacing = 1.1f;

    /// <summary>
    /// Snapshot from the latest SetOverrides call on any text; OverridesHaveChanged compares the
    /// live settings against it.
    /// </summary>
    private OverrideState currentState = new OverrideState();
    // The offset applied to each text, since one override can serve many texts.
    private Dictionary<SpriteText, OverrideState> appliedStates = new Dictionary<SpriteText, OverrideState>();

    public void ApplyOverrides(SpriteText spriteText)
    {
        // Other locales leave the text exactly as it is.
        if (LocalizationManager.CurrentLocale != m_Locale)
        {
            return;
        }

        SetOverrides(spriteText);
    }

    private void SetOverrides(SpriteText spriteText)
    {
        if (null == spriteText)
        {
            return;
        }
        
        // Set font
        if (m_Font != null && m_FontMaterial != null)
        {
            // Replaced only when both font and material are set and either one differs, so an
            // already applied font is not set again.
            if (spriteText.font != m_Font || spriteText.GetComponent<Renderer>().sharedMaterial != m_FontMaterial)
            {
                spriteText.SetFont(m_Font, m_FontMaterial);
            }
        }

        // Set font size
        if (m_CharacterSize != 0)
        {
            // A zero size, spacing or line spacing means the text keeps its own value.
            if (spriteText.characterSize != m_CharacterSize)
            {
                spriteText.SetCharacterSize(m_CharacterSize);
            }
        }

        // Set character spacing
        if (m_CharacterSpacing != 0)
        {
            if (spriteText.characterSpacing != m_CharacterSpacing)
            {
                spriteText.CharacterSpacing = m_CharacterSpacing;
            }
        }

        // Set line spacing
        if (m_LineSpacing != 0)
        {
            if (spriteText.lineSpacing != m_LineSpacing)
            {
                spriteText.SetLineSpacing(m_LineSpacing);
            }
        }

        // Change the position
        {
            Vector3 position = spriteText.transform.position;

            // Remove the previous state
            OverrideState applied;
            // A text seen for the first time counts as offset zero, so it receives the full
            // offset.
            if (!appliedStates.TryGetValue(spriteText, out applied))
            {
                applied = new OverrideState();
            }
            // With offset (2,1), the first call moves the text by (2,1); after changing it to
            // (3,1), the next call moves it by (1,0), and repeating moves nothing. Z never
            // changes.
            float deltaX = m_PositionOffset.x - applied.Position.x;
            float deltaY = m_PositionOffset.y - applied.Position.y;

            spriteText.transform.position = new Vector3(position.x + deltaX, position.y + deltaY, position.z);
        }

        // Records the applied offset, so the next SetOverrides on this text adds only the change.
        currentState = new OverrideState(this);
        appliedStates[spriteText] = currentState;
    }

    private bool OverridesHaveChanged()
    {
        OverrideState state = new OverrideState(this);
        return state != currentState;
    }

    /// <summary>
    /// Value snapshot of one entry's settings, compared field by field.
    /// </summary>
    private class OverrideState
    {
        private bool overrideCharacterSize;
        private float characterSize;
        private bool overrideCharacterSpacing;
        private float characterSpacing;
        private bool overrideLineSpacing;
        private float lineSpacing;

        public Vector3 Position { get; set; }

        public OverrideState()
        {
            Position = new Vector3(0f, 0f, 0f);
            overrideCharacterSize = false;
            characterSize = 1.0f;
            overrideCharacterSpacing = false;
            characterSpacing = 1.0f;
            overrideLineSpacing = false;
            lineSpacing = 1.1f;
        }

        /// <summary>
        /// Copies the offset and three sizes; the override flags keep their default of false.
        /// </summary>
        public OverrideState(LocaleOverrides localeOverrides)
        {
            Position = localeOverrides.m_PositionOffset;
            characterSize = localeOverrides.m_CharacterSize;
            characterSpacing = localeOverrides.m_CharacterSpacing;
            lineSpacing = localeOverrides.m_LineSpacing;
        }

        public override bool Equals(object other)
        {
            bool result = false;

            if (other is OverrideState)
            {
                result = Equals((OverrideState) other);
            }

            return result;
        }

        public bool Equals(OverrideState that)
        {
            return this.Position == that.Position && this.overrideCharacterSize == that.overrideCharacterSize && this.characterSize == that.characterSize && this.overrideCharacterSpacing == that.overrideCharacterSpacing && this.characterSpacing == that.characterSpacing && this.overrideLineSpacing == that.overrideLineSpacing && this.lineSpacing == that.lineSpacing;
        }


        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Calls Equals on the second operand, so that operand must not be null.
        /// </summary>
        public static bool operator ==(OverrideState rhs, OverrideState lhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(OverrideState rhs, OverrideState lhs)
        {
            return !lhs.Equals(rhs);
        }
    }
}
