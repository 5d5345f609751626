using System.Collections.Generic;
using UnityEngine;
using static QuavaVoAPIModels;

#if UNITY_WEBPLAYER
#else
#endif

/// <summary>
/// Generic loading panel
/// </summary>
public class PanelLoading : PanelUtility
{
	public bool m_DestroyOnDismiss							= true;
	
	public UIScrollList _friendlies;
	public UIScrollList _enemies;
	public GameObject _shipPrefab;
	public GameObject _weaponPrefab;
	public GameObject _infoPrefab;
    public GameObject _namePrefab;
    public SpriteText _localPlayerName;

    public float _shipScale					                        = 1.0f;
	public float _weaponScale				                        = 1.0f;
	
	public Vector3 _weaponOffset;
	public Vector3 _infoOffset;
	public Vector3 _nameOffset;

    private bool _isEnabled;
    private static bool m_Init;

    public class Pair<T, U>
    {
        public Pair() { }

        public Pair(T first, U second)
        {
            this.First = first;
            this.Second = second;
        }

        public T First { get; set; }
        public U Second { get; set; }
    }

    public class Parameters
    {
        public string name;
        public int team;
        public long playerID;
        public int shipIndex;
        public int shipSkinIndex;
        public int weaponIndex;
        public int shipMasteryLevel;
        public int weaponMasteryLevel;
        public LoadingStatus curStatus;
    }

    public enum LoadingStatus
    {
        DISCONNECTED = 0,
        LOADING = 1,
        READY = 2,
        WAITING = 3,
        CONNECTING = 4
    }

    private struct PlayerInfo
    {
        public LoadingStatus status;
        public SpriteText statusText;
        public SpriteText nameText;
    }

    private Dictionary<int, Dictionary<long, PlayerInfo>> _loadingShips = new Dictionary<int, Dictionary<long, PlayerInfo>>();
			
	public override void Awake()
    {															
        if (m_Init)
        {
            //There's already one of us in the scene, remove this one
            Destroy(gameObject);
            return;
        }
        transform.parent = null;
		DontDestroyOnLoad(gameObject);
        m_Init = true;

		if(null != _friendlies)
			DontDestroyOnLoad(_friendlies);
		if(null != _enemies)
			DontDestroyOnLoad(_enemies);

		base.Awake();
	}
	
	public override void Start()
    {	
		base.Start();
	}

    public override void OnEnable()
    {
        if (_isEnabled)
            return;
        _isEnabled = true;
        
        Messenger<Parameters>.AddListener(gameObject, "UpdateLoadingShip", OnUpdateLoadingShip);
        Messenger.AddListener(gameObject, "ShowLoading", OnShowLoading);
        Messenger.AddListener(gameObject, "HideLoading", OnHideLoading);
        
		base.OnEnable();

		if(null != _friendlies)
		{
			_friendlies.repositionOnEnable = false;
			_friendlies.gameObject.SetActive(true);
		}
		
		if(null != _enemies)
		{
			_enemies.repositionOnEnable = false;
			_enemies.gameObject.SetActive(true);
		}
	}

    public override void OnDisable()
    {
        if (!_isEnabled)
            return;
        _isEnabled = false;
        
        Messenger<Parameters>.RemoveListener(gameObject, "UpdateLoadingShip", OnUpdateLoadingShip);
        Messenger.RemoveListener(gameObject, "ShowLoading", OnShowLoading);
        Messenger.RemoveListener(gameObject, "HideLoading", OnHideLoading);

        base.OnDisable();
		
		if(null != _friendlies)
			_friendlies.gameObject.SetActive(false);
		
		if(null != _enemies)
			_enemies.gameObject.SetActive(false);
	}
	
    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);

        JavaScriptCommunicator.OnInGame();
    }

	public override void OnDismissEnd(EZTransition EZTFinished)
	{
		base.OnDismissEnd(EZTFinished);

		_loadingShips = new Dictionary<int, Dictionary<long, PlayerInfo>>();

		if(null != _friendlies)
			_friendlies.ClearList(true);
		
		if(null != _enemies)
			_enemies.ClearList(true);

        Destroy(gameObject);
        m_Init = false;
	}

    private void OnShowLoading()
    {
        if (!m_IsVisible)
            BringIn();
    }

    private void OnHideLoading()
    {
        Dismiss();
    }

    private void OnUpdateLoadingShip(ref Parameters p)
    {
        UpdateLoadingShip(p.name, p.team, p.playerID, p.shipIndex, p.shipSkinIndex, p.weaponIndex, p.shipMasteryLevel, p.weaponMasteryLevel, p.curStatus);
    }

	void UpdateLoadingShip(string name, int team, long playerID, int shipIndex, int shipSkinIndex, int weaponIndex, int shipMasteryLevel, int weaponMasteryLevel, LoadingStatus curStatus)
	{
        if (!m_IsVisible)
            BringIn();

        //set our player name hud
        if (null != _localPlayerName)
        {
            long accountID = 0;
            Messenger<long>.BroadcastToAllListeners("DrameLor:GetLocalAccountID", ref accountID);

            if (playerID == accountID)
            {
                if (_localPlayerName.Text != name)
                    _localPlayerName.Text = name;
            }
        }

		if(null == _friendlies && null == _enemies)
			return;

        Dictionary<long, PlayerInfo> loadedPlayers = null;

		if(!_loadingShips.TryGetValue(team, out loadedPlayers))
		{
            Dictionary<long, PlayerInfo> _getLoadedPlayers = new Dictionary<long, PlayerInfo>();
            _loadingShips[team] = _getLoadedPlayers;
            loadedPlayers = _getLoadedPlayers;
        }

        PlayerInfo toChange;
		if(!loadedPlayers.TryGetValue(playerID, out toChange))
		{
			GameObject container = new GameObject("PlayerLoadingObject");
			container.transform.position = Vector3.zero;
			
			UIListItemContainer listItemContainer = container.AddComponent<UIListItemContainer>();
			
			GameObject _ship = Instantiate(_shipPrefab) as GameObject;
			PanelShipThumbnail shipThumbnail = _ship.GetComponent<PanelShipThumbnail>();
			
			shipThumbnail.SetSelectedSkin(shipSkinIndex);
			shipThumbnail.ChangeShipType(shipIndex);
			shipThumbnail.SetPortraitOnlyMode();
			shipThumbnail.SetMasteryLevel(shipMasteryLevel);
			
			_ship.transform.position = Vector3.zero;
			if(!Mathf.Approximately(_shipScale,1.0f))
				_ship.transform.localScale = new Vector3(_shipScale,_shipScale,_shipScale);
			_ship.transform.parent = container.transform;
			
			Utilities.ScanChildrenUpward(_ship.transform);
			
			GameObject _weapon = Instantiate(_weaponPrefab) as GameObject;
			listItemContainer.AddChild(_weapon);
							
			PanelShipThumbnail weaponThumbnail = _weapon.GetComponent<PanelShipThumbnail>();
			weaponThumbnail.ChangeShipType(weaponIndex);
			weaponThumbnail.SetPortraitOnlyMode();
			weaponThumbnail.SetMasteryLevel(weaponMasteryLevel);
			
			if(!Mathf.Approximately(_weaponScale,1.0f))
				_weapon.transform.localScale = new Vector3(_weaponScale,_weaponScale,_weaponScale);
			_weapon.transform.parent = container.transform;
			_weapon.transform.localPosition = _weaponOffset;
			
			Utilities.ScanChildrenUpward(_weapon.transform);
			
			GameObject _info = Instantiate(_infoPrefab) as GameObject;
            listItemContainer.AddChild(_info);
			_info.transform.parent = container.transform;
			_info.transform.localPosition = _infoOffset;
			
			Utilities.ScanChildrenUpward(_info.transform);

            GameObject _playerName = Instantiate(_namePrefab) as GameObject;
            listItemContainer.AddChild(_playerName);
            _playerName.transform.parent = container.transform;
            _playerName.transform.localPosition = _nameOffset;

            Utilities.ScanChildrenUpward(_playerName.transform);

            loadedPlayers[playerID] = toChange = new PlayerInfo
            {
                status = curStatus,
                statusText = _info.GetComponentInChildren<SpriteText>(),
                nameText = _playerName.GetComponentInChildren<SpriteText>()
            };
            switch (curStatus)
            {
                case LoadingStatus.DISCONNECTED:
                    toChange.statusText.Text = "[#db7d7d]Disconnected";
                    break;
                case LoadingStatus.LOADING:
                    toChange.statusText.Text = "[#959595]Loading";
                    break;
                case LoadingStatus.READY:
                    toChange.statusText.Text = "[#cdff7f]Ready";
                    break;
                default:
                    toChange.statusText.Text = curStatus.ToString();
                    break;
            }
            toChange.nameText.Text = name;
            
			if(team == 0) // friendlies
			{
				if(null != _friendlies)
					_friendlies.AddItem(container);
			}
			else
			{
				if(null != _enemies)
					_enemies.AddItem(container);
			}		
		}
		else if(curStatus != toChange.status)
		{
            toChange.statusText.Text = curStatus.ToString();
            toChange.status = curStatus;
            loadedPlayers[playerID] = toChange;
        }
	}
}
