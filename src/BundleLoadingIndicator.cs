/*
 * Polls the asset bundle manager each frame and shows the attached sprite while anything is
 * downloading, hiding it otherwise; it starts hidden on enable.
 */
using UnityEngine;
/// <summary>
/// Shows the sprite while any asset bundle is downloading.
/// </summary>

public class BundleLoadingIndicator : MonoBehaviour
{
	protected SpriteRoot	 _sprite;
	protected bool			   _hidden = false;

	void Awake()
	{
		_sprite = GetComponent<SpriteRoot>();
	}


	void OnEnable()
	{
		Hide( true );
	}


	void OnDisable()
	{
	}
	
	void Update()
	{
		// _hidden keeps the last state, so the sprite's Hide is called only when the state
		// actually changes.
		if( AssetBundleManager.IsAnythingDownloading() )
		{
			if( IsHidden() )
			{
				Hide(false);
			}
		}
		else
		{
			if( !IsHidden() )
			{
				Hide(true);
			}
		}
	}
	

	bool IsHidden()
	{
		return _hidden;
	}

	void Hide( bool hidden )
	{
		_hidden = hidden;

		if ( null != _sprite )
		{
			_sprite.Hide( hidden );
		}
	}
}
