using ManagedSteam;
using ManagedSteam.CallbackStructures;
using UnityEngine;

namespace SteamworksAPI {
    /// <summary>
    /// Forwards Steam microtransaction approvals to listeners of "DrameLor:FinalizePurchase".
    /// </summary>
    public class User {
        public IUser Me;

        public string Path { get; private set; }

        public User() {
            Me = Steamworks.SteamInterface.User;
            Path = Me.GetUserDataFolder().Path;

            Me.MicroTxnAuthorizationResponse += Me_MicroTxnAuthorizationResponse;
        }

        /// <summary>
        /// Only broadcasts "DrameLor:InitPurchase" with the option ID; Steam itself is not called
        /// here.
        /// </summary>
        public void InitPayment(int optionID) {
            Messenger<int>.BroadcastToAllListeners("DrameLor:InitPurchase", ref optionID);
        }

        private void Me_MicroTxnAuthorizationResponse(MicroTxnAuthorizationResponse value) {
            // Only Authorized == 1 is forwarded, and a denied order sends no message.
            if (value.Authorized == 1) {
                var request = new QuavaVoAPIModels.IapFinalizeRequest();
                request.OrderID = value.OrderID.ToString();
                Messenger<QuavaVoAPIModels.IapFinalizeRequest>.BroadcastToAllListeners("DrameLor:FinalizePurchase", ref request);
            }
        }
    }
}
