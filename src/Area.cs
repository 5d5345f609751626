using System;

/// <summary>
/// Area is used to as the outer bounds of a node.
/// </summary>
[Serializable]
public class Area
{
	/// <summary>
	/// The start x position
	/// </summary>
	public float startX;

	/// <summary>
	/// The start z position
	/// </summary>
	public float startZ;

	/// <summary>
	/// The width across the x axis
	/// </summary>
	public float widthX;

	/// <summary>
	/// The width across the z axis
	/// </summary>
	public float widthZ;

	/// <summary>
	/// The second argument sets startZ despite its name.
	/// </summary>
	public Area(float sx, float sy, float wx, float wz)
	{
		startX = sx;
		startZ = sy;
		widthX = wx;
		widthZ = wz;
	}
}
