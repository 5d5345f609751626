/*
 * After one frame, activates only the forge weapon object whose index matches ActiveWeaponID and
 * deactivates all the others.
 */
using UnityEngine;
using System.Collections;

public class ForgeWeaponListener : MonoBehaviour
{
	public GameObject[] m_ForgeWeapons;
	
	private IEnumerator Start()
	{
		yield return null;
		// If no listener answers, the index stays −1 and every weapon object is deactivated.
		int weaponIndex = -1;
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref ForgeManager.ActiveWeaponID, ref weaponIndex);
		for (int iWeap = 0; iWeap < m_ForgeWeapons.Length; ++iWeap)
		{
			if (null == m_ForgeWeapons[iWeap])
			{
				continue;
			}
			
			m_ForgeWeapons[iWeap].SetActive(iWeap == weaponIndex);
		}
	}
}
