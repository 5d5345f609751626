/*
 * Removes the Camera component from this object at Start unless m_UseCamera is set.
 */
using UnityEngine;

public class ServerStartup : MonoBehaviour
{
    public bool m_UseCamera = false;

    private void Start()
    {

        if(false == m_UseCamera)
        {
            Camera cam = this.GetComponent<Camera>();
            if (null != cam)
            {
                // The rest of the GameObject stays; only the Camera component is destroyed.
                Destroy(cam);
                Debug.Log("Camera destroyed");
            }
        }

    }
}
