using System.Collections.Generic;
using UnityEngine;
using static QuavaVoAPIModels;

public class StoreTopItem : MonoBehaviour
{
    public Transform m_FeaturedThumbnailHolder;
    public PanelShipThumbnail m_FeaturedThumbnailPrefab_Ship;
    public PanelShipThumbnail m_FeaturedThumbnailPrefab_Weapon;
    public StoreItemThumbnail m_FeaturedThumbnailPrefab_Generic;
    /// <summary>
    /// The option ID shown by the generic prefab when no ship or weapon qualifies. A negative value
    /// turns the fallback off.
    /// </summary>
    public int m_DefaultTopItem = 101;
    
    protected GameObject m_FeaturedThumbnailInstance;

    /// <summary>
    /// Add listening events
    ///  </summary>
    private void OnEnable()
    {
        Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfoComplete);
        // A refresh goes to the same handler, but that handler only builds when no instance
        // exists, so a refresh never replaces the featured item.
        Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfoComplete);
    }

    /// <summary>
    /// Remove listening events
    /// </summary>
    private void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfoComplete);
        Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfoComplete);
    }

    /// <summary>
    /// Initialization
    /// </summary>
    private void Start()
    {
        bool UserInfoLoaded = false;
        // Covers user info that finished loading before this object subscribed.
        Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref UserInfoLoaded);

        if (UserInfoLoaded)
        {
            OnLoadUserInfoComplete();
        }
    }

    /// <summary>
    /// Triggered when user options are received from dramelor
    /// </summary>
    private void OnLoadUserInfoComplete()
    {
        if (null == m_FeaturedThumbnailInstance)
        {
            CreateItem();
        }
    }
    
    private void CreateItem()
    {
        // clean up the existing instance (not sure this will matter as we could just turn it off)?
        if (null != m_FeaturedThumbnailInstance)
        {
            m_FeaturedThumbnailInstance.transform.parent = null;
            Destroy(m_FeaturedThumbnailInstance);
        }

        // if we don't have a place to build it, we be lost
        if (null == m_FeaturedThumbnailHolder)
        {
            return;
        }
        
        // the if checks against prefab == null should not be needed but just in case
        // spawn ship if we have a ship prefab, otherwise a weapon if we have that prefab        
        for (int saleCount = 0; saleCount < 2; ++saleCount)
        {
            // Two passes: the first accepts only items on sale, the second any unowned item. The
            // resulting priority is ship on sale, weapon on sale, any ship, any weapon, then the
            // generic default.
            if (null != m_FeaturedThumbnailPrefab_Ship)
            {
                int shipID = GetFirstUnownedOption("ship", saleCount == 0);
                if (-1 < (shipID))
                {
                    int shipIndex = 0;
                    // gonna be true given shipID isn't -1
                    Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref shipID, ref shipIndex);
    
                    // shipIndex stays 0 if no listener sets it.
                    PanelShipThumbnail thumbnail = Instantiate(m_FeaturedThumbnailPrefab_Ship
                        , m_FeaturedThumbnailHolder.transform.position
                        , m_FeaturedThumbnailHolder.transform.rotation) as PanelShipThumbnail;

                    thumbnail.ChangeShipType(shipIndex);

                    m_FeaturedThumbnailInstance = thumbnail.gameObject;
                    
                    // Reparenting keeps the holder's world position and rotation given to
                    // Instantiate.
                    m_FeaturedThumbnailInstance.transform.parent = m_FeaturedThumbnailHolder;
                    Utilities.ScanChildrenUpward(m_FeaturedThumbnailInstance.transform);
    
                    // found ship prefab so just get out
                    return;
                }
            }
    
            if (null != m_FeaturedThumbnailPrefab_Weapon)
            {
                // didn't find a ship so look for weapon that is unowned
                int weaponID = GetFirstUnownedOption("weapon", saleCount == 0);
                if (-1 < (weaponID))
                {
                    int weaponIndex = 0;
                    // gonna be true given weaponID isn't -1
                    Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref weaponID, ref weaponIndex);
    
                    PanelShipThumbnail thumbnail = Instantiate(m_FeaturedThumbnailPrefab_Weapon
                        , m_FeaturedThumbnailHolder.transform.position
                        , m_FeaturedThumbnailHolder.transform.rotation) as PanelShipThumbnail;

                    thumbnail.ChangeShipType(weaponIndex);
                    
                    m_FeaturedThumbnailInstance = thumbnail.gameObject;
                    
                    m_FeaturedThumbnailInstance.transform.parent = m_FeaturedThumbnailHolder;
                    Utilities.ScanChildrenUpward(m_FeaturedThumbnailInstance.transform);
    
                    return;
                }
            }
        }

        // no weapons, no ships good bye. -->generic will be a default weapon or ship here

        if (null != m_FeaturedThumbnailPrefab_Generic && m_DefaultTopItem >= 0)
        {
            // Reached only when neither pass found a ship or a weapon.
            StoreItemThumbnail thumbnail = Instantiate(m_FeaturedThumbnailPrefab_Generic, m_FeaturedThumbnailHolder.transform.position, m_FeaturedThumbnailHolder.transform.rotation) as StoreItemThumbnail;
    
            thumbnail.SetFromOption(m_DefaultTopItem);
        
            m_FeaturedThumbnailInstance = thumbnail.gameObject;
            
            m_FeaturedThumbnailInstance.transform.parent = m_FeaturedThumbnailHolder;
            Utilities.ScanChildrenUpward(m_FeaturedThumbnailInstance.transform);
        }
    }

    /// <summary>
    /// Given a store option category, see if any item matches the category and isn't purchased by the user
    /// </summary>
    /// <param name="type">store option type to search for</param>
    /// <returns></returns>
    private int GetFirstUnownedOption(string type, bool requireSale) 
    {
        Dictionary<int, Option> optionList = null;

        Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref type, ref optionList);

        // if we don't have a options list, well then we don't have a valid option
        if (optionList == null)
        {
            return -1;
        }
    
        // Dictionary enumeration order is not defined, so this returns the first match found, not
        // the lowest ID. An option counts as unowned here only when it has no user values at all;
        // Unlocked is not read. The cost check uses the regular PC cost.
        foreach (Option option in optionList.Values)
        {
	        // store must be visible and not owned
            if (option.Visible 
                && (option.UserValues == null || option.UserValues.Count == 0)
	            && (!requireSale || option.IsOnSale)
	            && (option.PcCost > 0 || option.IgcCost > 0 || option.IapCost > 0)
                && (!option.HasExtra("hideUnlessOwned")))
            {
                return option.OptionID;
            }
        }

        // nothing found, so return not valid
        return -1;
    }
}
