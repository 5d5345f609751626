using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using static QuavaVoAPIModels;

/// <summary>
/// Previews the selected ship and skin, shows the Bang balance and prices, and confirms Bang
/// purchases. It is driven almost entirely by Messenger messages.
/// </summary>
public class ShipSelectManager : MonoBehaviour {
   public UIPanelManager m_PlayButtonPanel = null;
   public UIPanelManager m_BuyButtonsPanel = null;
   public SpriteText     m_CurrentBangField = null;
   public SpriteText     m_CurrentFBField = null;
   public SpriteText     m_ShipBangCostField = null;
   public SpriteText     m_ShipFBCostField = null;
   public SpriteText     m_SkinBangCostField= null;
   public SpriteText     m_SkinFBCostField = null;
   public UIPanel        m_ConfirmPanel;
   public GameObject[]   m_DisableDuringConfirm; //Disable these objects whenever the confirm panel comes up. Expects to find UIButtons on the listed objects

   public bool           m_DEBUGAllowAnyShip = false; //Use this to preview ships before unlocking
   public Vector3        m_StartingShipLocation = new Vector3(100f, 0f, 0f);

   private int           m_CurrentBang = 0;
   private int           m_CurrentFBCredits = 0;
   private bool          m_ShipAvailable = false;
   private bool          m_ShipOwned = false;
   private int           m_ShipOptionID = -1;
   private int           m_SkinIndex = -1;
   private int           m_SkinOptionID = -1;
   private GameObject    m_ShipPreviewObject;

   // Variables involved in acting on purchase result
   private struct ConfirmOptions {
      public bool Bang { get; set; } //Was the purchase made with Bang or MoneyBang?
      public bool Ship { get; set; } //Is this purchase for a ship (or a skin?)
   }
   private ConfirmOptions m_Confirming = new ConfirmOptions();

   //This is a map from option id to available ship option
   Dictionary<int, Option> m_AvailableShips;
   //This is a map from parent option id to a player's specific option status
   Dictionary<int, UserOption> m_PlayerOptions;

   /// <summary>
   /// Both load flags must be true before a load handler refreshes the panels.
   /// </summary>
   bool m_ShipsHaveBeenLoaded = false;
   bool m_PlayerHasBeenLoaded = false;
   bool m_ReadyToProceed = false;

   //Used in lieu of setting the ship as a GameObject we can control, this was the expected process path
   public GameObject m_ShipSelectImage;
   //I wish they wouldn't have put the available ships list in the shipview object but it works
   public PlayerShipList m_PlayerShipList;

   enum PlayPanelStates
   {
      /// <summary>
      /// These values are cast to int and passed to BringIn, so changing a number changes which
      /// panel state comes in.
      /// </summary>
      PlayPanelStatePlay = 1,
      PlayPanelStateNotOwned = 2,
      PlayPanelStateNothing = 3,
   }

   enum PurchasePanelStates
   {
      PurchasePanelSkins = 1,
      PurchasePanelShips = 2,
      PurchasePanelOwned = 3,
      PurcahsePanelForecasting = 4,
      PurchasePanelNothing = 5,
   }

   // Use this for initialization
   void Start () {      
      //Initialize this component asynchronously
      //First load the user's records
      //We cannot use any API calls until the static initialization completes

      LoadAvailableShips();

      // If the user options aren't available yet, m_PlayerOptions stays null and
      // OnUserRecordLoaded fills it in later.
      Messenger<Dictionary<int, UserOption>>.BroadcastToAllListeners("DrameLor:GetUserOptions", ref m_PlayerOptions);
      if (null != m_PlayerOptions)
      {
         m_PlayerHasBeenLoaded = true;
      }

      //Make all of the buttons visible
      //We're not going to wait for the player to load because
      //It can take a while and the rest of the panel is mostly functional despite not being purchasable
      m_ReadyToProceed = true;      

      //Grab player credits
      Messenger<int>.BroadcastToAllListeners("GetCurrentBang", ref m_CurrentBang);      
      UpdateTextFields();

      //The buttons init() for their fade and sizing, so we need to delay our calls into them
      Invoke("SetupInitialPanels", 0.1f);
   }

   void OnEnable()
   {
       // Every listener added here is removed with the same key in OnDisable, so a disabled screen
       // receives no messages.
       Messenger<int>.AddListener(this.gameObject, MsgKeys.SetUserShipType, OnSetUserShipType);
       Messenger.AddListener(this.gameObject, "AvailableShipsLoaded", LoadAvailableShips);
       Messenger<int>.AddListener(this.gameObject, "SetUserShipSkinType", OnSetUserShipSkinType);
       Messenger<bool, int>.AddListener(this.gameObject, "PurchaseResult", OnPurchaseResult);
       Messenger<int>.AddListener(this.gameObject, "SetCurrentBang", OnSetCurrentBang);
       Messenger.AddListener(this.gameObject, "DrameLor:LoadUserInfoComplete", OnUserRecordLoaded);

   }

   void OnDisable()
   {
       Messenger<int>.RemoveListener(this.gameObject, MsgKeys.SetUserShipType, OnSetUserShipType);
       Messenger.RemoveListener(this.gameObject, "AvailableShipsLoaded", LoadAvailableShips);
       Messenger<int>.RemoveListener(this.gameObject, "SetUserShipSkinType", OnSetUserShipSkinType);
       Messenger<bool, int>.RemoveListener(this.gameObject, "PurchaseResult", OnPurchaseResult);
       Messenger<int>.RemoveListener(this.gameObject, "SetCurrentBang", OnSetCurrentBang);
       Messenger.RemoveListener(this.gameObject, "DrameLor:LoadUserInfoComplete", OnUserRecordLoaded);
   }

   void OnSetCurrentBang(ref int Bang)
   {
      m_CurrentBang = Bang;
      UpdateTextFields();
   }

   void SetupInitialPanels()
   {
      int idx = 0;
      int skinidx = 0;
      Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref idx);
      Messenger<int>.BroadcastToAllListeners("GetUserShipSkinType", ref skinidx);

      // The ship is set before the skin because OnSetUserShipType rebuilds the preview and resets
      // it to skin 0. Sending the saved skin afterwards puts it back.
      Messenger<int>.BroadcastToAllListeners(MsgKeys.SetUserShipType, ref idx);
      Messenger<int>.BroadcastToAllListeners("SetUserShipSkinType", ref skinidx);

      Invoke("ShowBG", 0.01f);
   }

   void ShowBG()
   {
      int idx = 0;
      Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref idx);
      ChooseBackground(idx);
   }

   void ChooseBackground(int ShipID)
   {
      // ShipID must be within the bounds of m_ShipPrefabs; the null checks don't guard the range.
      if (null != m_ShipSelectImage && null != m_PlayerShipList && null != m_PlayerShipList.m_ShipPrefabs[ShipID])
      {
         ShipPurchaseTexture spt = m_PlayerShipList.m_ShipPrefabs[ShipID].GetComponent<ShipPurchaseTexture>();
         if (null != spt)
         {
            Material mat = spt.m_PurchaseTexture;
            if (null != mat)
            {
               m_ShipSelectImage.GetComponent<Renderer>().material = mat;
               // Writing to .material changes this renderer's own material instance, not the
               // shared asset.
               m_ShipSelectImage.GetComponent<Renderer>().material.color = Color.white;
            }
         }
      }
   }

   //We need to know whether each ship is available - which skins are available is interior to the ship prefab and the skin component will handle that
   void LoadAvailableShips()
   {
     string type = "ship";
     Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref type, ref m_AvailableShips);

     // Whichever of the ship list and the player record loads second triggers the first full
     // refresh, since both flags must be set.
     m_ShipsHaveBeenLoaded = true;
     if (m_PlayerHasBeenLoaded)
     {
        m_ReadyToProceed = true;
        RefreshPanels();
     }
   }

   //The player user record is downloaded and saved automatically by default.
   void OnUserRecordLoaded()
   {
      // Fetches the options and the balance again, because either may have changed since Start.
      Messenger<Dictionary<int, UserOption>>.BroadcastToAllListeners("DrameLor:GetUserOptions", ref m_PlayerOptions);      

      m_PlayerHasBeenLoaded = true;
      Messenger<int>.BroadcastToAllListeners("GetCurrentBang", ref m_CurrentBang);      

      if (m_ShipsHaveBeenLoaded)
      {
         m_ReadyToProceed = true;
         RefreshPanels();
      }
   }

   void OnSetUserShipType(ref int ShipType)
   {    
      //Clear existing ship object (if any)
      if (null != m_ShipPreviewObject)
      {
         // Destroy takes effect at the end of the frame, so the reference is cleared here for the
         // null checks that follow.
         Destroy(m_ShipPreviewObject);
         m_ShipPreviewObject = null;

         //Reset End of Game API variables on the Global Object
         m_ShipOptionID = -1;
      }

      // Reset our ship purchase state
      m_ShipAvailable = false;
      m_ShipOwned = false;

      Spawnable selectedShip = null;
      Messenger<int, Spawnable>.BroadcastToAllListeners(MsgKeys.GetShipSpawnableFromIndex, ref ShipType, ref selectedShip);

      if (null != selectedShip)
      {
         ChooseBackground(ShipType);
         //Create a copy of our ship
         Spawnable shipCopy = Instantiate(selectedShip, m_StartingShipLocation, Quaternion.identity) as Spawnable;
         if (null != shipCopy)
         {
             m_ShipPreviewObject = shipCopy.gameObject;
             PrefabPointer.SetPrefab(m_ShipPreviewObject, selectedShip.gameObject);
         }

         if (null == m_ShipPreviewObject)
         {
            Debug.Log("Couldn't create ship object for ship select!");
         }
         else
         {

            // The preview is a copy of a playable ship, so the input, energy and achievement
            // components are removed.
            InputHandler inputHandler = m_ShipPreviewObject.GetComponent<InputHandler>();
            if (null != inputHandler)
            {
               //Ghost our ship object components that manage gameplay
               GameObject.Destroy(inputHandler);
            }         

            EnergyPool[] energyPools = m_ShipPreviewObject.GetComponents<EnergyPool>();
            if (energyPools.Length > 0)
            {
               foreach (EnergyPool p in energyPools) { GameObject.Destroy(p); }            
            }

            AchievementLoader achievements = m_ShipPreviewObject.GetComponent<AchievementLoader>();
            if (null != achievements)
            {
               GameObject.Destroy(achievements);
               achievements = null;
            }

            //Set the object's skin to the default (should chain into setting the buttons correct)
            int skinCount = 1;         
            // The count is asked of the preview object only, then sent to every listener along
            // with that object.
            Messenger<int>.Broadcast(m_ShipPreviewObject, "GetNumberAvailableSkins", ref skinCount);
            Messenger<int, GameObject>.BroadcastToAllListeners("SetNumberAvailableSkins", ref skinCount, ref m_ShipPreviewObject);

            //Check that we have the right data attached
            SkinList skinsList = m_ShipPreviewObject.GetComponent<SkinList>();
            // In this branch the skin is not reset and the text fields are not refreshed.
            if (null == m_AvailableShips || null == skinsList)
            {               
               Debug.Log("Missing available ships, player options, or a ship doesn't have a SkinList component");
               DisplayShipAvailable(false);
            }
            else {
               m_ShipOptionID = skinsList.m_ShipOptionID;
               if (m_AvailableShips.ContainsKey(m_ShipOptionID))
               {
                  Option shipO = m_AvailableShips[m_ShipOptionID];
                  UserOption p = null;
                  // A ship counts as owned if its option is AutoSet, if the debug flag is on, or
                  // if the player's record for it is unlocked.
                  if (shipO.AutoSet || m_DEBUGAllowAnyShip || ( null != m_PlayerOptions && m_PlayerOptions.TryGetValue(shipO.OptionID, out p) && p.Unlocked) )
                  {
                     // m_ShipOwned must be set before DisplaySkinPanel runs, because
                     // DisplaySkinPanel reads it to choose the buy panel state.
                     m_ShipOwned = true;
                     DisplayShipAvailable(true);
                     DisplaySkinPanel(true);
                  } 
                  else
                  {
                     DisplayShipAvailable(false);
                     DisplaySkinPanel(false);
                  }
               } else 
               {
                  //This ship was something else I guess
                  Debug.Log("NoKey");
                  DisplayShipAvailable(false);
                  DisplaySkinPanel(false, false);
               }

               //Reset to the default skin
               int desiredSkin = 0;
               // Index 0 of the preview's SkinList. This goes back through OnSetUserShipSkinType,
               // which sets the panels and the text.
               Messenger<int>.BroadcastToAllListeners("SetUserShipSkinType", ref desiredSkin);         
               UpdateTextFields();
            }         
         }
      }
      else
      {
         DisplayShipAvailable(false);
         DisplaySkinPanel(false, false);
      }
   }

   /// <summary>
   /// Returns null if the ship list isn't loaded or the id is unknown; callers must check.
   /// </summary>
   Option GetShipOption(int ShipOptionID)
   {
      if (null != m_AvailableShips && m_AvailableShips.ContainsKey(ShipOptionID))
      {
         return m_AvailableShips[ShipOptionID];
      }
      return null;
   }

   /// <summary>
   /// Skins are looked up under their ship option's Children, keyed by skin option id. Returns null
   /// if any step is missing.
   /// </summary>
   Option GetSkinOption(int ShipOptionID, int SkinOptionID)
   {
      if (null != m_AvailableShips && m_AvailableShips.ContainsKey(ShipOptionID))
      {
         Option shipO = m_AvailableShips[ShipOptionID];
         if (null != shipO && null != shipO.Children && shipO.Children.ContainsKey(SkinOptionID))
         {            
            return shipO.Children[SkinOptionID];
         }
      }

      return null;
   }

   /// <summary>
   /// If an option lookup fails, the matching cost fields keep whatever text they had before.
   /// </summary>
   void UpdateTextFields()
   {
      if (null != m_CurrentBangField)
      {
         m_CurrentBangField.Text = m_CurrentBang.ToString();
      }

      if (null != m_CurrentFBField)
      {
         m_CurrentFBField.Text = m_CurrentFBCredits.ToString();
      }

      Option shipO = GetShipOption(m_ShipOptionID);
      if (null != shipO)
      {
         if (null != m_ShipBangCostField)
         {
            m_ShipBangCostField.Text = shipO.IgcCost.ToString();
         }

         if (null != m_ShipFBCostField)
         {
            m_ShipFBCostField.Text = shipO.IapCost.ToString();
         }
      }

      
      Option skinO = GetSkinOption(m_ShipOptionID, m_SkinOptionID);
      if (null != skinO)
      {
         if (null != m_SkinBangCostField)
         {
            m_SkinBangCostField.Text = skinO.IgcCost.ToString();
         }

         if (null != m_SkinFBCostField)
         {
            m_SkinFBCostField.Text = skinO.IapCost.ToString();
         }
      }
   }

   void OnSetUserShipSkinType(ref int SkinIndex)
   {
      // Skin messages are ignored until a preview exists and the ship list is loaded.
      if (null == m_ShipPreviewObject) { return; }

      //Change the render and the control objects on our ship object
      SkinList skins = m_ShipPreviewObject.GetComponent<SkinList>();      
      if (null == skins || null == m_AvailableShips) { return; }

      m_SkinIndex = SkinIndex;
      // SkinIndex must be within m_Skins; it is not range-checked.
      SkinList.Skin skin = skins.m_Skins[SkinIndex];
      m_SkinOptionID = skin.m_OptionID;
      bool AvailableCheck = false;

      Option skinO = GetSkinOption(skins.m_ShipOptionID, skin.m_OptionID);
      if (null != skinO)
      {                  
         //Check to see if we have a record of owning this skin yet
         UserOption up;
         if ( skinO.AutoSet || (null != m_PlayerOptions && m_PlayerOptions.TryGetValue(skinO.OptionID, out up) && up.Unlocked) ) {         
            AvailableCheck = true;
         }
      }

      if (AvailableCheck)
      {
         // An owned skin still shows the play state according to whether the ship itself is owned.
         DisplayShipAvailable(m_ShipOwned);
         DisplaySkinPanel(true, true);  
      } 
      else
      {
         DisplayShipAvailable(false);
         DisplaySkinPanel(true, false);
      }

      UpdateTextFields();
   }

   void DisplayShipAvailable(bool IsAvailable)
   {
      if (null != m_PlayButtonPanel)
      {
         m_PlayButtonPanel.BringIn((int)PlayPanelStates.PlayPanelStatePlay);
      }
   }

   /// <summary>
   /// Precedence: not ready gives Nothing; a ship neither owned nor available gives Forecasting;
   /// showing and owned gives Owned or Skins, depending on IsSkinPurchased; anything else gives
   /// Ships.
   /// </summary>
   void DisplaySkinPanel(bool IsShowing, bool IsSkinPurchased = false)
   {
      //This function sets the skin panel based on the game state and whether we're showing the panel (while in selection)
      if (null == m_BuyButtonsPanel)
      {
         return;
      } 
      
      if (false == m_ReadyToProceed)
      { 
         //No records have ever been loaded (probably a connection error)
         m_BuyButtonsPanel.BringIn((int)PurchasePanelStates.PurchasePanelNothing);         
      } 
      else if (false == m_ShipOwned && false == m_ShipAvailable)
      {
         m_BuyButtonsPanel.BringIn((int)PurchasePanelStates.PurcahsePanelForecasting);         
      }
      else if (IsShowing && m_ShipOwned)
      {
         //Grab the preview object's current skin         
         if (null != m_ShipPreviewObject)
         {
            // Starts at 1, so the count stays 1 if the preview object doesn't answer.
            int desiredSkin = 1;
            Messenger<int>.Broadcast(m_ShipPreviewObject, "GetNumberAvailableSkins", ref desiredSkin);
            Messenger<int, GameObject>.BroadcastToAllListeners("SetNumberAvailableSkins", ref desiredSkin, ref m_ShipPreviewObject);
         }

         //We need to use the shippreviewobject here because we need to know which skins are available
         if (IsSkinPurchased) 
         {
            m_BuyButtonsPanel.BringIn((int)PurchasePanelStates.PurchasePanelOwned);
         }
         else 
         {            
             m_BuyButtonsPanel.BringIn((int)PurchasePanelStates.PurchasePanelSkins);
         }         
      } else 
      {
         m_BuyButtonsPanel.BringIn((int)PurchasePanelStates.PurchasePanelShips);
      }
   }

   /// <summary>
   /// Passing true enables the controls. Objects with neither a UIButton nor a UIScrollList are
   /// skipped.
   /// </summary>
   void DisableConfirmControls(bool Enabled)
   {
      foreach (GameObject o in m_DisableDuringConfirm)
      {
         UIButton button = o.GetComponent<UIButton>();
         if (button)
         {
            button.controlIsEnabled = Enabled;
         }
         else
         {
            UIScrollList list = o.GetComponent<UIScrollList>();
            if (list)
            {
               list.controlIsEnabled = Enabled;
            }
         }
      }
   }

   //Message from the Confirm Panel Components
   void UserChoice(bool Ok) 
   {
      // The panel is dismissed and the controls re-enabled on both OK and cancel. Only Bang
      // purchases act on OK.
      m_ConfirmPanel.Dismiss();
      DisableConfirmControls(true);

      if (Ok)      
      {                        
         if (m_Confirming.Bang)
         {
            if (m_Confirming.Ship)
            {
               BuyShipWithBangFinish();
            } else {
               BuySkinWithBangFinish();
             }
            
         }
      }
   }

   /// <summary>
   /// A null ParentID means a ship; otherwise OptionID is a skin under ParentID. Only one
   /// confirmation can be pending, because m_Confirming is overwritten here and read later in
   /// UserChoice.
   /// </summary>
   void ShowConfirm(int OptionID, int? ParentID, bool Bang)
   {      
      if (null == m_ConfirmPanel) { return; }

      Option o = null;
      if (!ParentID.HasValue) {
         o = GetShipOption(OptionID);                        
      }
      else {
         o = GetSkinOption(ParentID.GetValueOrDefault(), OptionID);
      }

      if (null == o) { Debug.Log("Bad Option:" + OptionID.ToString()); return; }
      m_Confirming.Bang = Bang;
      m_Confirming.Ship = !ParentID.HasValue;

      ConfirmPurchase message = m_ConfirmPanel.GetComponent<ConfirmPurchase>();
      if (null != message)
      {
         // The dialog always shows IgcCost, whichever currency flag is passed.
         message.ShowDialog("Spend [#FF0000]" + o.IgcCost.ToString(), "[#FFFFFF]on [#00FF00]" + o.Name + "[#FFFFFF]?", Bang);
      }
      DisableConfirmControls(false);
      return;
   }


   //ALL OF THESE ARE CALLED AFTER THE BUTTON IS PRESSED
   //Ship Bang purchase first asks to confirm then the function2 is called
   void BuyShipWithBang () 
   {
      ShowConfirm(m_ShipOptionID, null, true);                  
   }

   //Called from UserChoice callback upon confirm
   void BuyShipWithBangFinish() 
   {
      Option shipOp = GetShipOption(m_ShipOptionID);
      // The balance is checked again when the player confirms, because SetCurrentBang can change
      // it while the dialog is open. The test is inclusive: a cost of 500 with a balance of 500
      // passes. Nothing is deducted here; m_CurrentBang only changes through SetCurrentBang or
      // GetCurrentBang.
      if (null != shipOp && shipOp.IgcCost <= m_CurrentBang)
      {
         // A ship is recorded with parent -1, and a skin with its ship's option id as parent. The
         // arguments are option id, then parent id.
         int skinID = -1;
         // Purchases confirmed with Bang are recorded as s_ProgressCompleted. Results arriving
         // through OnPurchaseResult are recorded as s_ProgressPurchased.
         float progress = UserOption.s_ProgressCompleted;
         string results = null;

         Messenger<int, int, float, string>.BroadcastToAllListeners("DrameLor:SetOption", ref m_ShipOptionID, ref skinID, ref progress, ref results);

         // This rebuilds the preview from the stored ship type, which destroys the current copy
         // and resets the skin to 0.
         RefreshPanels();
      }
   }

   void BuyShipWithFB() 
   {
      Option shipOp = GetShipOption(m_ShipOptionID);
   }

   //Skin has to be owned either from purchase in this manager or from what's saved in the db that previews the top panel ship to value
   void BuySkinWithBang() 
   {
      ShowConfirm(m_SkinOptionID, m_ShipOptionID, true);                  
   }

   void BuySkinWithBangFinish() 
   {
      Option skinOp = GetSkinOption(m_ShipOptionID, m_SkinOptionID);
      if (null != skinOp && skinOp.IgcCost <= m_CurrentBang )
      {
         float progress = UserOption.s_ProgressCompleted;
         string results = null;
         Messenger<int, int, float, string>.BroadcastToAllListeners("DrameLor:SetOption", ref m_SkinOptionID, ref m_ShipOptionID, ref progress, ref results);

         //Force a refresh on the ship by re-selecting it
         OnSetUserShipSkinType(ref m_SkinIndex);
      }
   }

   void BuySkinWithFB() 
   {
      Option skinOp = GetSkinOption(m_ShipOptionID, m_SkinOptionID);
   }



   void OnPurchaseResult(ref bool Success, ref int OptionID)
   {

      Debug.Log("Purchase:" + Success.ToString() + ":" + OptionID.ToString());
      if (Success)
      {
         // Only the currently selected skin or ship is matched, and the skin is tested first. A
         // result for any other option is logged and ignored.
         if (OptionID == m_SkinOptionID)
         {
            float progress = UserOption.s_ProgressPurchased;
            string results = null;

            Messenger<int, int, float, string>.BroadcastToAllListeners("DrameLor:SetOption", ref m_SkinOptionID, ref m_ShipOptionID, ref progress, ref results);

            //Force a refresh on the ship by re-selecting it
            OnSetUserShipSkinType(ref m_SkinIndex);
         }
         else if (OptionID == m_ShipOptionID)
         {
            int skinID = -1;
            float progress = UserOption.s_ProgressPurchased;
            string results = null;

            Messenger<int, int, float, string>.BroadcastToAllListeners("DrameLor:SetOption", ref m_ShipOptionID, ref skinID, ref progress, ref results);

            //Ship purchase completed, refresh panels
            RefreshPanels();
         }
      }        
   }

   /// <summary>
   /// Reruns the full ship setup for the stored ship, including rebuilding the preview and
   /// resetting the skin.
   /// </summary>
   void RefreshPanels()
   {
      int idx = 0;
      Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref idx);
      OnSetUserShipType(ref idx);
   }
}
