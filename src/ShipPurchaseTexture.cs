/*
 * Holds a single material reference that is assigned on the object.
 */
using UnityEngine;

public class ShipPurchaseTexture : MonoBehaviour
{
	public Material m_PurchaseTexture;
}
