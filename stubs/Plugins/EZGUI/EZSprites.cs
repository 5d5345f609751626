// Stand-in for the EZ GUI library (AnBSoft): sprites and sprite text. They keep their state (size, colour,
// hidden, text, font settings); nothing is drawn.
using UnityEngine;

public class SpriteRoot : MonoBehaviour
{
	public enum ANCHOR_METHOD { MIDDLE_CENTER }

	public float width;
	public float height;
	public ANCHOR_METHOD anchor = ANCHOR_METHOD.MIDDLE_CENTER;
	public Color color = Color.white;
	public bool persistent;
	public Camera renderCamera;
	[HideInInspector] public bool m_hidden;

	public virtual void Start() {}

	protected virtual void OnEnable() {}

	protected virtual void OnDisable() {}

	public Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	public virtual void SetColor(Color c) { color = c; }

	public virtual void Hide(bool tf) { m_hidden = tf; }

	public bool IsHidden() { return m_hidden; }

	public virtual Camera RenderCamera
	{
		get { return renderCamera; }
		set { renderCamera = value; }
	}

	public ANCHOR_METHOD Anchor
	{
		get { return anchor; }
		set { SetAnchor(value); }
	}

	public void SetAnchor(ANCHOR_METHOD a) { anchor = a; }

	public void SetSize(float w, float h)
	{
		width = w;
		height = h;
	}

	/// <summary>Sizes come from the texture in a real build; here a sprite keeps the size it has.</summary>
	public virtual void CalcSize() {}
}

public class SpriteBase : SpriteRoot {}

public class AutoSpriteBase : SpriteBase {}

public class PackedSprite : AutoSpriteBase
{
	protected string m_curAnim;

	public void PlayAnim(string name) { m_curAnim = name; }
}

public class SimpleSprite : SpriteBase
{
	public bool autocalculatePixelDimensions = true;
	protected Texture m_texture;
	protected Vector2 m_pixelDimensions;
	protected Vector2 m_lowerLeftPixel;

	public void SetTexture(Texture tex) { m_texture = tex; }

	public void SetPixelDimensions(int x, int y) { m_pixelDimensions = new Vector2(x, y); }

	public void SetLowerLeftPixel(int x, int y) { m_lowerLeftPixel = new Vector2(x, y); }
}

public class SpriteText : MonoBehaviour
{
	public enum Anchor_Pos { Upper_Left, Upper_Center, Upper_Right, Middle_Left, Middle_Center, Middle_Right, Lower_Left, Lower_Center, Lower_Right }

	public string text = "";
	public Color color = Color.white;
	public float characterSize = 1f;
	public float characterSpacing = 1f;
	public float lineSpacing = 1.1f;
	public float maxWidth;
	public bool multiline = true;
	public float offsetX;
	public Anchor_Pos anchor = Anchor_Pos.Upper_Left;
	public TextAsset font;
	public Camera renderCamera;
	[SerializeField] protected bool m_hidden;
	[SerializeField] protected bool m_persistent;
	protected Material m_fontMaterial;
	protected Rect3D m_clippingRect;
	protected bool m_clipped;

	public virtual void Start() {}

	public virtual string Text
	{
		get { return text; }
		set { text = (value == null) ? "" : value; }
	}

	public Color Color
	{
		get { return color; }
		set { SetColor(value); }
	}

	public void SetColor(Color c) { color = c; }

	public void Hide(bool tf) { m_hidden = tf; }

	public bool IsHidden() { return m_hidden; }

	public void SetCharacterSize(float size) { characterSize = size; }

	public float CharacterSpacing
	{
		get { return characterSpacing; }
		set { characterSpacing = value; }
	}

	public void SetLineSpacing(float spacing) { lineSpacing = spacing; }

	/// <summary>The distance from one line's top to the next one's.</summary>
	public float LineSpan { get { return characterSize * lineSpacing; } }

	/// <summary>Characters are taken as half as wide as they are tall.</summary>
	protected float WidthOf(string s) { return s.Length * characterSize * 0.5f * characterSpacing; }

	/// <summary>The width of the longest line as written, without wrapping.</summary>
	public float GetFullWidth()
	{
		float w = 0f;
		foreach (string line in text.Split('\n')) w = Mathf.Max(w, WidthOf(line));
		return w;
	}

	public float TotalWidth
	{
		get { return (maxWidth > 0f && multiline) ? Mathf.Min(GetFullWidth(), maxWidth) : GetFullWidth(); }
	}

	/// <summary>Lines shown: the text's own lines, each wrapped at maxWidth when multiline.</summary>
	public int GetDisplayLineCount()
	{
		if (!multiline) return 1;
		int count = 0;
		foreach (string line in text.Split('\n'))
			count += (maxWidth > 0f) ? Mathf.Max(1, Mathf.CeilToInt(WidthOf(line) / maxWidth)) : 1;
		return count;
	}

	public void SetFont(TextAsset fontDef, Material mat)
	{
		font = fontDef;
		m_fontMaterial = mat;
	}

	public void SetFont(SpriteFont f, Material mat) { SetFont(f.fontDef, mat); }

	/// <summary>
	/// This is empty here, while the library's SpriteText rebuilds its text mesh in this call.
	/// </summary>
	public void UpdateMesh() {}

	public Camera RenderCamera
	{
		get { return renderCamera; }
		set { renderCamera = value; }
	}

	public bool Persistent
	{
		get { return m_persistent; }
		set { m_persistent = value; }
	}

	public Rect3D ClippingRectText
	{
		get { return m_clippingRect; }
		set { m_clippingRect = value; m_clipped = true; }
	}

	public void UnclipText() { m_clipped = false; }
}
