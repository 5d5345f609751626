/*
 * Draws a 0.25-radius wire sphere at the object's position in the editor while drawGizmo is set.
 */
using UnityEngine;

public class DebugShowSelf : MonoBehaviour
{
    public bool drawGizmo = true;

    private void OnDrawGizmos()
    {
        if (drawGizmo)
        {
            Gizmos.DrawWireSphere(base.transform.position, 0.25f);
        }
    }
}
