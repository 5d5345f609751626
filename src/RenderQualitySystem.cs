/// <summary>
/// The render quality levels the options slider sets (the quality level index stored in the
/// player's settings).
/// </summary>
public class RenderQualitySystem
{
	public enum RenderQuality
	{
		LOW = 0
	}
}
