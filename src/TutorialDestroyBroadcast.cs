/*
 * On destruction, broadcasts its GameObject by ref through a local, since a property cannot be a
 * ref argument.
 */
using UnityEngine;

public class TutorialDestroyBroadcast : MonoBehaviour
{
    public void OnDestroy()
    {
        GameObject myObject = gameObject;
        Messenger<GameObject>.BroadcastToAllListeners(MsgKeys.DestroyedMissionObject, ref myObject);
    }
}
