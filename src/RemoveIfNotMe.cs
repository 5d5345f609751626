/*
 * Hides this renderer when its loadout belongs to a player that is not the local one.
 */
using UnityEngine;

public class RemoveIfNotMe : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        if (null == GetComponent<Renderer>())
            return;

        //find my loadout
        Loadout pLoadout = Utilities.GetComponentInParents<Loadout>(gameObject);

        // Without a loadout or an owning player node, the renderer stays visible.
        if (null != pLoadout)
        {
            PlayerNode playerNode = pLoadout.GetOwnerPlayerNode();
            if (playerNode != null && !playerNode.m_IsMe)
            {
                GetComponent<Renderer>().enabled = false;
            }
        }
    }
}
