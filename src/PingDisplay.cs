using UnityEngine;

/// <summary>
/// Shows ping effects on the minimap panel and turns modifier-clicks on it into pings. When
/// connected as a client, pings go to the team.
/// </summary>
public class PingDisplay : MonoBehaviour 
{
    public enum PingType
    { 
        NORMAL,     // Normal callout ping
        ATTACK,     // Attack here style ping
        SILENT,     // No sound ping
        Audio = NORMAL,
        Silent = SILENT
    };

    public float _secondsBetweenPings = 1.0f;   // Limit how fast a player can "spam" a ping.

	public BasicEffect _PingFX = null;						// Effect to play on the client that pinged
    public BasicEffect _PingFXAttack = null;                // Effect to play on the client that pinged for an attack ping
    public BasicEffect _PingFXSilent = null;                // Effect to play on the client that pinged for new silent ping

    /// <summary>
    /// Uses realtimeSinceStartup, so the spam limit ignores Time.timeScale.
    /// </summary>
    private float _lastPingTime = 0.0f;

    // Use this for initialization
    void Start()
    {
        UIInteractivePanel iPanel = GetComponent<UIInteractivePanel>();
        // Without the panel no clicks become pings, but messenger pings still display.
        if (null == iPanel)
        {
            Debug.LogError("This needs a UIInteractivePanel to work right now");
            return;
        }

        iPanel.AddInputDelegate(HandleMouseTick);
    }

    protected void OnEnable()
    {
        Messenger<Vector3, PingDisplay.PingType>.AddListener(gameObject, MsgKeys.ShowPing, OnShowPing);
        Messenger<Vector3, PingDisplay.PingType>.AddListener(gameObject, MsgKeys.ShowPingFromWorldSpace, OnShowPingFromWorldSpace);
    }

    protected void OnDisable()
    {
        Messenger<Vector3, PingDisplay.PingType>.RemoveListener(gameObject, MsgKeys.ShowPing, OnShowPing);
        Messenger<Vector3, PingDisplay.PingType>.RemoveListener(gameObject, MsgKeys.ShowPingFromWorldSpace, OnShowPingFromWorldSpace);
    }

    protected void OnShowPingFromWorldSpace(ref Vector3 pingLoc, ref PingType type)
    {   
        Camera miniMapCamera = null;
        Messenger<Camera>.BroadcastToAllListeners(MsgKeys.GetMinimapCamera, ref miniMapCamera);
        if(null == miniMapCamera)
        {
            Debug.LogError("No minimap camera found for displaying a ping.");
            return;
        }

        // Translate the incoming 3D position into the minimap's viewspace.
        Vector3 minimapCameraViewportLoc = miniMapCamera.WorldToScreenPoint(pingLoc);
        Vector3 pingOffset = Vector3.zero;
        // Needs the minimap camera to render to a texture. A point in view gives 0..1, for example
        // x 128 on a 256-wide texture gives 0.5.
        pingOffset.x = minimapCameraViewportLoc.x / miniMapCamera.targetTexture.width;
        pingOffset.y = minimapCameraViewportLoc.y / miniMapCamera.targetTexture.height;

        // Modify the ping based on the minimap renderer texture offset
        if( null != GetComponent<Renderer>() && null != GetComponent<Renderer>().material )
        {
            Vector2 tileOffset = GetComponent<Renderer>().material.mainTextureOffset;
            Vector2 tileScale = GetComponent<Renderer>().material.mainTextureScale;
            // Undoes the material tiling. With offset 0.25 and scale 0.5, a ping at 0.5 lands at
            // 0.5 of the shown tile.
            pingOffset.x = (pingOffset.x - tileOffset.x) / tileScale.x;
            pingOffset.y = (pingOffset.y - tileOffset.y) / tileScale.y;
        }
         
        // Translate the incoming position into the UI camera world space
        Camera uiRenderCamera = GetUIRenderCamera();
        if(null == uiRenderCamera)
        {
            Debug.LogError("No UI render camera found for displaying a ping.");
            return;
        }

        // Get the middle of the minimap, move to the left if 0.5, move right of 0.5 for the x position
        Vector3 minimapLoc = Vector3.zero;
        // Centre-relative, in local-scale units. At 0.75 across a scale of 4 it gives 1.
        minimapLoc.x = (pingOffset.x - 0.5f) * transform.localScale.x;
        minimapLoc.y = (pingOffset.y - 0.5f) * transform.localScale.y;
        minimapLoc.z = 0.0f;

        // Call the actual display function.
        OnShowPing(ref minimapLoc, ref type);
    }

    protected void OnShowPing(ref Vector3 pingLoc, ref PingType type)
    {
        // Set the ping's z position
        // this assumes it's an ortho camera
        pingLoc.z = -0.1f;

        // Attack and silent pings fall back to the normal effect when theirs is unset. If that is
        // unset too, nothing plays.
        BasicEffect fxToUse = _PingFX;
        if (type == PingDisplay.PingType.SILENT && null != _PingFXSilent)
        {
            fxToUse = _PingFXSilent;
        }
        else if (type == PingDisplay.PingType.ATTACK && null != _PingFXAttack)
        {
            fxToUse = _PingFXAttack;
        }

		if(null != fxToUse)
		{
            // Offset the effect's position so it will stay in the right spot even if this object had the local pivot moved, like the Minimap.
            pingLoc = pingLoc + transform.position;

            // Play the local version of the "world" ping effect at the recorded location.
			BasicEffect fx = BasicEffect.PlayEffect( gameObject, fxToUse );
			if(null != fx)
			{
				fx.transform.position = pingLoc;
			}
		}
    }

    // Handle mouse clicks on our panel
    void HandleMouseTick(ref POINTER_INFO ptr)
    {
        // are we clicking on and within the panel?
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP &&
            InputAdapter.GetKey(Constants.KeyBindID.KeyClickModifierPingMiniMap) == true &&
            Time.realtimeSinceStartup - _lastPingTime >= _secondsBetweenPings)
        {
            // Left button gives a normal ping. Any other button gives an attack ping.
            PingType type =
                ptr.actionID == (int)POINTER_INFO.BUTTON.LEFT ?
                    PingType.NORMAL :
                    PingType.ATTACK;

            // translate into the relative space of the UIPanel/Minimap
            Camera uiRenderCamera = GetUIRenderCamera();
            Vector3 mouseClickLoc = uiRenderCamera.ScreenToWorldPoint(ptr.devicePos);
            // Makes the point relative to this object, the space OnShowPing expects before it adds
            // transform.position back.
            mouseClickLoc -= transform.position;

            // If none, display a local ping
            if (uLink.Network.isClient == false ||
                uLink.Network.status != uLink.NetworkStatus.Connected ||
                uLink.Network.isServerOrCellServer == true)  // Singleplayer mode 
            {
                OnShowPing(ref mouseClickLoc, ref type);
            }
            else  // Send to our team
            {
                Messenger<Vector3, PingType>.BroadcastToAllListeners(MsgKeys.SendPingToTeam, ref mouseClickLoc, ref type);
            }

            // Only accepted taps update the timestamp, so rejected clicks don't extend the wait.
            _lastPingTime = Time.realtimeSinceStartup;
        }
    }

    // Use the first UI camera if there is one, otherwise the main camera.
    protected Camera GetUIRenderCamera()
    {
        if(UIManager.Exists() && null != UIManager.instance.uiCameras[0].camera )
        {
            return UIManager.instance.uiCameras[0].camera;
        }

        // Camera.main is null when no camera is tagged MainCamera.
        return Camera.main;
    }
}
