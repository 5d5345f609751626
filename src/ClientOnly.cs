using UnityEngine;


/// <summary>
/// Destroys the game object if a client is running on the server
/// </summary>
public class ClientOnly : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        // Servers and cell servers both drop the whole game object, not only this component.
        if (uLink.Network.isServerOrCellServer)
        Destroy(this.gameObject);
    }
}
