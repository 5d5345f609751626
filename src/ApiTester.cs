/*
 * Logs a line each time the user-info-loaded message reaches this object.
 */
using UnityEngine;

public class ApiTester : MonoBehaviour 
{
	private void OnEnable()
	{
		Messenger<long>.AddListener(gameObject, "DrameLor:LoadUserInfoCompleteForUser", OnUserOptionsLoaded);
	}
	
	private void OnUserOptionsLoaded(ref long endAccountID)
	{
		Debug.Log ("Testing api");
	}
}
