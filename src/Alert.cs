/*
 * Describes one alert: its type, the team it concerns, friendly and enemy texts, how long it stays
 * on screen, and a second timer that decides how long it is remembered after being seen. The text
 * properties translate once and cache the result, falling back to the plain display strings when
 * translation yields null.
 */
using UnityEngine;


public class Alert : MonoBehaviour
{
	public enum AlertType
	{
		Generic,
		/// <summary>
		/// AlertTypeNone shares Generic's value, so the two names are interchangeable in
		/// comparisons.
		/// </summary>
		AlertTypeNone = Generic,	// no alert
		UnderAttack_ShieldBattery,
		UnderAttack_ShieldEmitter,
		UnderAttack_Base,
		UnderAttack_CoreShieldsDown,
		Destroyed_ShieldBattery,
		Destroyed_ShieldEmitter,
		Destroyed_Player,
		Destroyed_ChaosTitan,
		Summoning_ChaosTitan,
		Summoned_ChaosTitan,
		Capture_LostCP,
		Capture_GainedCP,
		Capture_UnderAttackCP,
		UnderAttack_Tower,
		Destroyed_Tower
	}
	
	public AlertType	typeOfAlert;
	public	string		displayTextFriendly = string.Empty;
	public	string		displayTextEnemy = string.Empty;
	public	float		displayTime		= 10.0f;
	public	float		spazTime		= 30.0f;
	public	BasicEffect	displayEffect	= null;
	public	BasicEffect	audioEffectFriendly		= null;
	public	BasicEffect	audioEffectEnemy		= null;
	public	bool		playAudioOnPing	= false;
	public	bool		isPositiveForTeam	= true;
    public	int			teamID			= -1;
	public	string		localizationCodeFriendly = string.Empty;
	public	string		localizationCodeEnemy = string.Empty;
	public		GameObject	victim				= null;
	public		GameObject	attacker			= null;

    protected string    _FriendlyText   = null;
    /// <summary>
    /// Translated on first read and cached in _FriendlyText, so later changes to the localization
    /// code or display text are not picked up. EnemyText follows the same rule with the enemy
    /// fields.
    /// </summary>
    public	string	    FriendlyText	
    {
        get
        {
            if (null == _FriendlyText)
            {
                _FriendlyText   = LocalizationManager.Translate(localizationCodeFriendly);
                if (null == _FriendlyText)
                {
                    _FriendlyText   = displayTextFriendly;
                }
            }
            return _FriendlyText;
        }
    }

    protected string    _EnemyText   = null;
    public	string	    EnemyText	
    {
        get
        {
            if (null == _EnemyText)
            {
                _EnemyText   = LocalizationManager.Translate(localizationCodeEnemy);
                if (null == _EnemyText)
                {
                    _EnemyText   = displayTextEnemy;
                }
            }
            return _EnemyText;
        }
    }

	protected Timer	timerSpaz	    = null;
	protected bool isDisabled = false;
	
	public bool IsDisabled
    {
        get
        {
            return isDisabled;
        }
        set
        {
            isDisabled = value;
        }
    }

	public void BeginSpazTimer()
	{
		timerSpaz       = new Timer(spazTime);
	}
	
	/// <summary>
	/// An alert whose timer was never started counts as elapsed, so it is treated as expired at
	/// once.
	/// </summary>
	public bool UpdateSpazTimer(float timeDelta)
	{
		if (null != timerSpaz)
		{
			timerSpaz.Update(timeDelta);
		    return timerSpaz.GetIsElapsed();
		}
		return true;
	}
	
	/// <summary>
	/// Two alerts count as the same event when type, team and victim match; display text and
	/// timings are not compared.
	/// </summary>
	public bool Equals(Alert compareToAlert)
	{
		if (null == compareToAlert)
		{
			return false;
		}
		
		if (compareToAlert.typeOfAlert != typeOfAlert)
		{
			return false;
		}
		
		if (compareToAlert.teamID != teamID)
		{
			return false;
		}
		
		if (compareToAlert.victim != victim)
		{
			return false;
		}
		
		return true;
	}
}
