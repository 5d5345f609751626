/*
 * Tags a Projectile object as a debris shield collectable with a configurable message name.
 */
using UnityEngine;

[RequireComponent(typeof(Projectile))]
public class DebrisShieldCollectable : MonoBehaviour
{
    public string m_CollectMessage = "DebrisShieldCollect";
}
