using UnityEngine;


public class MoveToMouse : MonoBehaviour
{
	void Start ()
	{
	
	}
	/// <summary>
	/// The indicator is moved every frame, so it follows the pointer with no smoothing.
	/// </summary>
	void Update ()
	{
        //-- Use the screen position with no Z offset, to ensure the movement indicator is placed
        //   at the proper position with respect to the Z position of the other GameObjects
        //   in the level.
        Vector3 mousePosition = RealDUtilities.GetStereoscopicCameraMousePosition();
        transform.position = mousePosition;
	}
}
