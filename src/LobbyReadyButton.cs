/*
 * Answers "GetLobbyReadyButton" requests sent to this object by writing its own UIButton into the
 * caller's ref argument, and listens only while enabled.
 */
using UnityEngine;

public class LobbyReadyButton : MonoBehaviour
{
    public void OnEnable()
    {
        Messenger<UIButton>.AddListener(gameObject, "GetLobbyReadyButton", OnGetLobbyReadyButton);
    }

    public void OnDisable()
    {
        Messenger<UIButton>.RemoveListener(gameObject, "GetLobbyReadyButton", OnGetLobbyReadyButton);
    }

    private void OnGetLobbyReadyButton(ref UIButton button)
    {
        button = GetComponent<UIButton>();
    }
}
