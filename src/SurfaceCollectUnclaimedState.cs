/*
 * Marks which costs one collect panel state covers, plus its cost text fields.
 */
using UnityEngine;

public class SurfaceCollectUnclaimedState : MonoBehaviour 
{
	public bool m_CostsIAP;
	public bool m_CostsPC;
	public bool m_CostsWarMarks;
	public SpriteText m_TextIAP;
	public SpriteText m_TextPC;
	public SpriteText m_TextWarMarks;
}
