/*
 * Answers every operation inside the Unity editor without any native library. Calls that would
 * reach a store, VK or a game service either do nothing or immediately invoke the matching
 * UnityBridge failure or empty-result delegate. Those callbacks fire synchronously, before the
 * method returns. Queries return fixed values: store None, zero free space, not logged in, not
 * connected. The VK token is assembled from a settings asset loaded in Init.
 */
using UnityEngine;

namespace Plugins.NativePlugin
{
    public class NativePluginEditor : NativePlugin
    {
        /// <summary>
        /// Loaded from Resources in Init. Resources.Load returns null when no asset named
        /// VkontakteSettings exists, and GetAccessTokenVk would then throw on the null reference.
        /// </summary>
        private VkontakteSettings settings;
        
        public NativePluginEditor(string gameObjectName) : base(gameObjectName)
        {
            
        }

        public override void Init()
        {
            settings = Resources.Load<VkontakteSettings>("VkontakteSettings");
        }

        public override void PresentLocalNotificationNow(string title, string text)
        {
            
        }

        public override void ScheduleLocalNotification(string title, string text, int delay)
        {
            
        }

        public override void CancelAllLocalNotifications()
        {
            
        }

        public override void ClearLocalNotifications()
        {
            
        }

        public override void InitStore(string json)
        {
            // The ?. means nothing happens when no handler is attached. Otherwise game code gets
            // its failure callback before InitStore returns.
            UnityBridge.onStoreInitializeFailed?.Invoke();
        }

        public override void InitiatePurchase(string productId)
        {
            UnityBridge.onPurchaseFailed?.Invoke("stub");
        }

        [System.Obsolete("Deprecated", true)]
        public override void RestorePurchase(string productId)
        {
            UnityBridge.onPurchaseRestored.Invoke(null);
        }

        public override void RestoreNonConsumablePurchases()
        {
            // Passes an empty array rather than null, so handlers can iterate it without a check.
            UnityBridge.onPurchasesNonConsumableRestored?.Invoke(new NativePlugin.Purchase[0]);
        }

        public override void GetNextConsumablePurchase(string previousSku, string previousToken)
        {
            UnityBridge.onPurchaseGetNextFailed?.Invoke("stub");
        }

        public override int GetStoreId()
        {
            // StoreType.None casts to 0.
            return (int) StoreType.None;
        }

        public override ulong AvailableInternalSize()
        {
            return 0;
        }

        public override void ShowAppUpdateDialog()
        {
            UnityBridge.onAppUpdateResult?.Invoke();
        }

        public override void InitVk(string appId, string scope)
        {
            // Unlike the other methods, this uses SendMessage, so a GameObject with exactly this
            // name must exist in the scene. GameObject.Find returns null otherwise, and the call
            // throws. The receiving script needs an OnVkInitialized method.
            GameObject.Find(gameObjectName).SendMessage("OnVkInitialized", "stub");
        }

        public override void AuthorizeVk()
        {
            UnityBridge.onVkAuthorizeFailed?.Invoke();
        }
        
        public override string GetAccessTokenVk()
        {
            // The doubled braces are literal braces in the interpolated string. The result carries
            // only the user_id and access_token keys, filled from the settings asset.
            return $"{{\"user_id\": \"{settings.GetUserEditor()}\", \"access_token\": \"{settings.GetTokenEditor()}\"}}";
        }

        public override void LogoutVk()
        {
            
        }

        public override bool IsLoggedInVk()
        {
            return false;
        }

        public override void AppRequestVk(string type, string userId, string text, string key)
        {
            // Reports an empty string as the request result.
            UnityBridge.onVkRequestResult?.Invoke(string.Empty);
        }

        public override void JoinGroupVk(string groupId)
        {
            UnityBridge.onVkGroupJoined?.Invoke();
        }

        public override void ConnectGameService()
        {
            UnityBridge.onGameServiceConnectFailed?.Invoke("stub");
        }

        public override void DisconnectGameService()
        {
            
        }

        public override bool IsConnectGameService()
        {
            return false;
        }
        
        public override void UnlockAchievementGameService(string achievementId)
        {
            
        }

        public override void IncrementAchievementGameService(string achievementId, int stepId)
        {
            
        }

        public override void ShowAchievementsUIGameService()
        {
            
        }

        public override void SubmitScoreGameService(string leaderboardId, long score)
        {
            
        }

        public override void ShowLeaderboardUIGameService(string leaderboardId)
        {
            
        }

        public override string GetPlayerGameService()
        {
            // A fixed player JSON whose keys match Player's id and name fields.
            return "{\"id\": \"editor\", \"name\": \"\"}";
        }
        
        public override void InitFb(string appId)
        {
        }
        
        public override void AuthorizeFb(string scope)
        {
        }
    }
}
