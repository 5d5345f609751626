/*
 * Switches a legacy Animation between idle, fly, boost and reverse clips when the movement-speed
 * handlers run, and blends bank-left and bank-right clips for turning. Init runs on every enable
 * and caches the clip states and their current speeds. It also starts each clip at a random phase
 * so copies don't move in step. Each speed handler sets its clip to the cached base speed times a
 * random factor between the min and max offset, then cross-fades to it.
 */
using UnityEngine;

/// <summary>
/// Change Animation With Speed
/// </summary>
[RequireComponent(typeof(Animation))]
public class ChangeAnimationWithSpeed : MonoBehaviour
{
    /// <summary>
    /// True only when both bank clips exist; otherwise OnMovementTurning does nothing.
    /// </summary>
    private bool _hasBanking = false;

    public float FadeLength = 0.3f;
    public float BankLength = 0.15f;

    private string _animBankLeft = "bankleft";
    private string _animBankRight = "bankright";
    private string _animIdle = "idle";
    private string _animMove = "fly";
    private string _animMoveFast = "boost";
    private string _animReverse = "reverse";

    /// <summary>
    /// With a base speed of 1.0, each switch plays the clip at a speed from 0.95 to 1.05.
    /// </summary>
    public float m_MinAnimationOffsetValue = 0.95f;
    public float m_MaxAnimationOffsetValue = 1.05f;

    /// <summary>
    /// Limits missing-clip warnings to the first enable.
    /// </summary>
    private bool _firstInit = true;
    /// <summary>
    /// Read from each clip state in Init; the speed handlers scale from these values.
    /// </summary>
    private float m_baseIdleSpeed = 1.0f;
    private float m_baseMoveSpeed = 1.0f;
    private float m_baseMoveFastSpeed = 1.0f;
    private float m_baseReverseSpeed = 1.0f;

    private AnimationState m_stateIdle;
    private AnimationState m_stateMove;
    private AnimationState m_stateMoveFast;
    private AnimationState m_stateReverse;

    private Animation m_animation;

    void Awake()
    {
        m_animation = GetComponent<Animation>();
    }

	void OnEnable()
    {
        Init();
    }

    private void OnDisable()
    {
        // we don't want to do anything on object disable
        // so we just need the exist to make the enable/disable checkbox
        // on the unity3d component show up
    }

    private void Init()
    {
        if (!string.IsNullOrEmpty(_animBankLeft) && !string.IsNullOrEmpty(_animBankRight) && null != m_animation[_animBankLeft] && null != m_animation[_animBankRight])
        {
            // Layer 1 lets banking blend on top of the layer-0 movement clips instead of being
            // stopped by their cross-fades.
            m_animation[_animBankLeft].layer = 1;
            m_animation[_animBankRight].layer = 1;
            _hasBanking = true;
        }

        m_stateIdle = !string.IsNullOrEmpty(_animIdle) ? m_animation[_animIdle] : null;
        m_stateMove = !string.IsNullOrEmpty(_animMove) ? m_animation[_animMove] : null;
        m_stateMoveFast = !string.IsNullOrEmpty(_animMoveFast) ? m_animation[_animMoveFast] : null;
        m_stateReverse = !string.IsNullOrEmpty(_animReverse) ? m_animation[_animReverse] : null;

        if (null == m_stateIdle)
        {
            if (_firstInit)
            {
                Debug.LogWarning("Missing Idle Animation! (" + name + ")");
            }
        }
        else
        {
            m_baseIdleSpeed = m_stateIdle.speed;

            // slightly randomize where in the animation it starts
            // this varies like a kate bush song
            m_stateIdle.normalizedTime = Random.value;
        }

        if (null == m_stateMove)
        {
            if (_firstInit)
            {
                Debug.LogWarning("Missing Move Animation! (" + name + ")");
            }
        }
        else
        {
            m_baseMoveSpeed = m_stateMove.speed;

            // slightly randomize where in the animation it starts
            // this varies like a kate bush song
            m_stateMove.normalizedTime = Random.value;
        }
        if (null == m_stateMoveFast)
        {
            if (_firstInit)
            {
                Debug.LogWarning("Missing MoveFast Animation! (" + name + ")");
            }
        }
        else
        {
            m_baseMoveFastSpeed = m_stateMoveFast.speed;

            // slightly randomize where in the animation it starts
            // this varies like a kate bush song
            m_stateMoveFast.normalizedTime = Random.value;
        }
        if (null == m_stateReverse)
        {
            if (_firstInit)
            {
                Debug.LogWarning("Missing Reverse Animation! (" + name + ")");
            }
        }
        else
        {
            m_baseReverseSpeed = m_stateReverse.speed;

            // slightly randomize where in the animation it starts
            // this varies like a kate bush song
            m_stateReverse.normalizedTime = Random.value;
        }

        _firstInit = false;
    }

    private void OnMovementSpeedIdle()
    {
        if (null != m_stateIdle)
        {
            // For example, a base speed of 1.0 becomes a random speed between 0.95 and 1.05 each
            // time idle is entered.
            m_stateIdle.speed = m_baseIdleSpeed * Random.Range(m_MinAnimationOffsetValue, m_MaxAnimationOffsetValue);
            m_animation.CrossFade(_animIdle, FadeLength);
        }
    }

    private void OnMovementSpeedNormal()
    {
        if (null != m_stateMove)
        {
            m_stateMove.speed = m_baseMoveSpeed * Random.Range(m_MinAnimationOffsetValue, m_MaxAnimationOffsetValue);
            m_animation.CrossFade(_animMove, FadeLength);
        }
    }

    private void OnMovementSpeedBoost()
    {
        if (null != m_stateMoveFast)
        {
            m_stateMoveFast.speed = m_baseMoveFastSpeed * Random.Range(m_MinAnimationOffsetValue, m_MaxAnimationOffsetValue);
            m_animation.CrossFade(_animMoveFast, FadeLength);
        }
    }

    private void OnMovementSpeedReverse()
    {
        if (null != m_stateReverse)
        {
            m_stateReverse.speed = m_baseReverseSpeed * Random.Range(m_MinAnimationOffsetValue, m_MaxAnimationOffsetValue);
            m_animation.CrossFade(_animReverse, FadeLength);
        }
    }

    private void OnMovementTurning(float val)
    {
        if (_hasBanking)
        {
            // val -0.6 blends the left bank clip in at weight 0.6 and fades the right one to 0,
            // both over BankLength seconds.
            float weight = Mathf.Abs(val);
            bool found = false;
            
            if (val > 0)
            {
                m_animation.Blend(_animBankRight, weight, BankLength);
                m_animation.Blend(_animBankLeft, 0, BankLength);
                found = true;
            }
            else if (val < 0)
            {
                m_animation.Blend(_animBankLeft, weight, BankLength);
                m_animation.Blend(_animBankRight, 0, BankLength);
                found = true;
            }

            // A val of exactly zero fades both bank clips out.
            if (found == false)
            {
                m_animation.Blend(_animBankLeft, 0, BankLength);
                m_animation.Blend(_animBankRight, 0, BankLength);
            }
        }
    }
}
