/*
 * Tags an object with a kind and a sub-kind that other code reads through messages on the object.
 * The two query handlers set a shared bool result to true on a match and never set it back to
 * false, so a caller must start it at false. The third handler copies both values out by
 * reference.
 */
using UnityEngine;

public class KillTag : MonoBehaviour
{
    public enum KillTagType
    {
        Unset,
        /// <summary>
        /// None is an alias of Unset with the same value, so both mean no tag.
        /// </summary>
        None = Unset,
        DotaTower,
        DotaBase,
        DotaCreep,
        Krill,
        Player,
        DotaShield,
        Self
    }

    public enum KillTagSubType
    {
        Unset,
        ChaosTitan,
        ElementalCannon,
        ElementalMissile,
        ElementalLightning,
        Obelisk,
        Shrine,
        SpawnedByPlayer
    }

    public KillTagType m_KillTagType;
    public KillTagSubType m_KillTagSubType;
    
    private void OnEnable()
    {        
        Messenger<KillTagType, KillTagSubType, bool>.AddListener(gameObject, "GetMatchesKillTag", OnGetMatchesKillTag);
        Messenger<KillTagType[], bool>.AddListener(gameObject, "GetMatchesKillTags", OnGetMatchesKillTags);
        Messenger<KillTagType, KillTagSubType>.AddListener(gameObject, "GetKillTagType", OnGetKillTagType);
    }

    private void OnDisable()
    {
        Messenger<KillTagType, KillTagSubType, bool>.RemoveListener(gameObject, "GetMatchesKillTag", OnGetMatchesKillTag);
        Messenger<KillTagType[], bool>.RemoveListener(gameObject, "GetMatchesKillTags", OnGetMatchesKillTags);
        Messenger<KillTagType, KillTagSubType>.RemoveListener(gameObject, "GetKillTagType", OnGetKillTagType);
    }

    private void OnGetMatchesKillTags(ref KillTagType[] TypeQuery, ref bool Result)
    {
        foreach(KillTagType type in TypeQuery)
        {
            // An Unset tag never matches, even if the query array holds Unset, and an empty array
            // leaves Result untouched.
            if (m_KillTagType == type && KillTagType.Unset != m_KillTagType)
            {
                Result = true;
                break;
            }
        }
    }
    private void OnGetMatchesKillTag(ref KillTagType TypeQuery, ref KillTagSubType SubTypeQuery, ref bool Result)
    {
        // An Unset sub-kind in the query matches any sub-kind: a query of (Player, Unset) matches
        // a Player tagged SpawnedByPlayer, but (Player, Obelisk) does not.
        if (m_KillTagType == TypeQuery && KillTagType.Unset != m_KillTagType && ((KillTagSubType.Unset == SubTypeQuery || m_KillTagSubType == SubTypeQuery)))
            Result = true;
    }

    private void OnGetKillTagType(ref KillTagType ReturnedKillTagType, ref KillTagSubType ReturnedKillTagSubType)
    {
        ReturnedKillTagType = m_KillTagType;
        ReturnedKillTagSubType = m_KillTagSubType;
    }
}
