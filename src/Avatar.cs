using UnityEngine;


/// <summary>
/// Avatar:
/// Holds the data to spawn an avatar in the world.
/// </summary>
public class Avatar : MonoBehaviour
{

}
