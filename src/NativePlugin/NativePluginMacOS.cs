/*
 * Initialises the native side on macOS through a single imported _init. Every other operation is
 * answered locally. Store init and get-next report failure, restoring returns an empty purchase
 * list, and VK init reports success with "stub". Both achievement calls report an unlock whatever
 * id or step they are given. Queries return store None, zero free space, a null VK token, not
 * logged in and not connected. The player is returned as the same fixed JSON the Editor bridge
 * uses.
 */
using System.Runtime.InteropServices;
using UnityEngine;

namespace Plugins.NativePlugin
{
    public class NativePluginMacOS : NativePlugin
    {
        /// <summary>
        /// The only native entry point here, imported the same way as on iOS.
        /// </summary>
        [DllImport("__Internal")]
        private static extern void _init(string gameObjectName_, bool isDebug);
        
        public NativePluginMacOS(string gameObjectName) : base(gameObjectName)
        {
            
        }

        public override void Init()
        {
            // Sends the object name and debug flag. Nothing else on this platform calls native
            // code.
            _init(gameObjectName, NativePluginSettings.IsDebug);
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
            // Invokes the failure delegate synchronously, so store setup always ends in failure
            // here.
            UnityBridge.onStoreInitializeFailed?.Invoke();
        }
        
        public override void InitiatePurchase(string productId)
        {
        }
        
        [System.Obsolete("Deprecated", true)]
        public override void RestorePurchase(string productId)
        {
            
        }

        public override void RestoreNonConsumablePurchases()
        {
            // An empty array rather than null, so handlers can loop over it safely.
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
        }

        public override void InitVk(string appId, string scope)
        {
            // Reports success through the UnityBridge delegate. The Editor bridge uses SendMessage
            // on the named object instead.
            UnityBridge.onVkInitialized?.Invoke("stub");
        }

        public override void AuthorizeVk()
        {
        }

        public override string GetAccessTokenVk()
        {
            // Returns null rather than a JSON token, so callers parsing the result must allow for
            // null.
            return null;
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
        }

        public override void JoinGroupVk(string groupId)
        {
            
        }

        public override void ConnectGameService()
        {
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
            // Fires the unlocked callback at once for any id. The increment override below does
            // the same, ignoring its step.
            UnityBridge.onAchievementUnlocked?.Invoke();
        }

        public override void IncrementAchievementGameService(string achievementId, int stepId)
        {
            UnityBridge.onAchievementUnlocked?.Invoke();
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
            // The same fixed JSON the Editor bridge returns, with id "editor" and an empty name.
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
