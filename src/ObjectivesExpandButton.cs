/*
 * Pressing this object broadcasts a ReviewObjectives message to all listeners through Messenger.
 */
#region

using UnityEngine;

#endregion

public class ObjectivesExpandButton : MonoBehaviour
{
    #region Protected functions

    private void OnPress()
    {
        Messenger.BroadcastToAllListeners("ReviewObjectives");
    }

    #endregion Protected functions
}
