/*
 * Calls into functions linked into the iOS app binary through P/Invoke, passing the GameObject
 * name as the first argument of every entry point. Init sends the name and debug flag. The store
 * receives every product id from the JSON list together with the shared secret from settings. VK
 * and GameKit-style operations map one-to-one onto the externs, with a few exceptions.
 * Achievements are reported as percentages: unlock sends 100, and increment sends the given step
 * value as the percent. Local notifications and disconnect do nothing. GetNextConsumablePurchase
 * answers at once with a failure callback instead of reaching native code.
 */
using System.Runtime.InteropServices;
using System.Linq;
using UnityEngine;

namespace Plugins.NativePlugin
{
    public class NativePluginIOS : NativePlugin
    {
        /// <summary>
        /// "__Internal" binds to symbols in the app executable itself, so these externs only
        /// resolve in an iOS build where the native code is linked in.
        /// </summary>
        [DllImport("__Internal")]
        private static extern void _init(string gameObjectName_, bool isDebug);

        [DllImport("__Internal")]
        private static extern void _initStore(string gameObjectName_, string sharedSecret, string[] iapIds);
        
        [DllImport("__Internal")]
        private static extern void _initiatePurchase(string gameObjectName_, string productId);
        
        [DllImport("__Internal")]
        private static extern void _restorePurchase(string gameObjectName_, string productId);
        
        [DllImport("__Internal")]
        private static extern void _restoreNonConsumablePurchases(string gameObjectName_);

        [DllImport("__Internal")]
        private static extern ulong _availableInternalSize(string gameObjectName_);
        
        [DllImport("__Internal")]
        private static extern void _showAppUpdateDialog(string gameObjectName_);
        
        [DllImport("__Internal")]
        private static extern void _vkInit(string gameObjectName_, string appId, string scope);
        
        [DllImport("__Internal")]
        private static extern void _vkAuthorize(string gameObjectName_);
        
        [DllImport("__Internal")]
        private static extern void _vkLogout(string gameObjectName_);
        
        /// <summary>
        /// For a string return, the marshaller copies the returned C string and frees the native
        /// pointer. The native side therefore has to return a heap-allocated copy.
        /// </summary>
        [DllImport("__Internal")]
        private static extern string _vkGetAccessToken(string gameObjectName_);
        
        [DllImport("__Internal")]
        private static extern void _vkSendRequest(string gameObjectName_, string type, string userId, string text, string key);
        
        [DllImport("__Internal")]
        private static extern void _vkJoinGroup(string gameObjectName_, string groupId);
        
        [DllImport("__Internal")]
        private static extern bool _vkIsLoggedIn(string gameObjectName_);

        [DllImport("__Internal")]
        private static extern void _gkConnect(string gameObjectName_);
        
        [DllImport("__Internal")]
        private static extern bool _gkIsAuthenticated(string gameObjectName_);
        
        [DllImport("__Internal")]
        private static extern void _gkShowLeaderboardUI(string gameObjectName_);
        
        [DllImport("__Internal")]
        private static extern void _gkShowAchievementsUI(string gameObjectName_);
        
        [DllImport("__Internal")]
        private static extern void _gkReportScore(string gameObjectName_, string leaderboardId, long value);

        /// <summary>
        /// The progress is a float percentage. Unlock and increment both go through this one entry
        /// point.
        /// </summary>
        [DllImport("__Internal")]
        private static extern void _gkReportAchievement(string gameObjectName_, string achievementId, float percent);

        [DllImport("__Internal")]
        private static extern string _gkLocalPlayer(string gameObjectName_);
        
        
        public NativePluginIOS(string gameObjectName) : base(gameObjectName)
        {
            
        }

        public override void Init()
        {
            // Unlike Android, no base URL is passed, only the name and debug flag.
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
            // Every id is forwarded whatever its type, so subscriptions are included here. For ids
            // [{a,0},{b,1},{c,2}], iaps becomes [a, b, c].
            var productIds = JsonUtility.FromJson<ProductIds>(json);
            var iaps = productIds.ids.Select(z => z.id).ToArray();
            _initStore(gameObjectName, NativePluginSettings.SharedSecret, iaps);
        }

        public override void InitiatePurchase(string productId)
        {
            _initiatePurchase(gameObjectName, productId);
        }

        [System.Obsolete("Deprecated", true)]
        public override void RestorePurchase(string productId)
        {
            _restorePurchase(gameObjectName, productId);
        }

        public override void RestoreNonConsumablePurchases()
        {
            _restoreNonConsumablePurchases(gameObjectName);
        }

        public override void GetNextConsumablePurchase(string previousSku, string previousToken)
        {
            // Never reaches native code. The failure callback with "stub" fires synchronously.
            UnityBridge.onPurchaseGetNextFailed?.Invoke("stub");
        }

        public override int GetStoreId()
        {
            return (int) NativePluginSettings.IOSStore;
        }

        public override ulong AvailableInternalSize()
        {
            // The native function returns the unsigned size directly, so no cast is needed.
            return _availableInternalSize(gameObjectName);
        }

        public override void ShowAppUpdateDialog()
        {
            _showAppUpdateDialog(gameObjectName);
        }

        
        public override void InitVk(string appId, string scope)
        {
            _vkInit(gameObjectName, appId, scope);
        }
        
        public override void AuthorizeVk()
        {
            _vkAuthorize(gameObjectName);
        }
        
        public override void AppRequestVk(string type, string userId, string text, string key)
        {
            _vkSendRequest(gameObjectName, type, userId, text, key);
        }

        public override void JoinGroupVk(string groupId)
        {
            _vkJoinGroup(gameObjectName, groupId);
        }

        public override void LogoutVk()
        {
            _vkLogout(gameObjectName);
        }

        public override bool IsLoggedInVk()
        {
            return _vkIsLoggedIn(gameObjectName);
        }
        
        public override string GetAccessTokenVk()
        {
            return _vkGetAccessToken(gameObjectName);
        }

        public override void ConnectGameService()
        {
            _gkConnect(gameObjectName);
        }

        public override void DisconnectGameService()
        {
        }

        public override bool IsConnectGameService()
        {
            return _gkIsAuthenticated(gameObjectName);
        }
        
        public override void UnlockAchievementGameService(string achievementId)
        {
            // Unlocking is reported as 100 percent progress.
            _gkReportAchievement(gameObjectName, achievementId, 100);
        }

        public override void IncrementAchievementGameService(string achievementId, int stepId)
        {
            // The int step is widened to float and sent as the percent. A stepId of 25 reports 25
            // percent, not an increment of 25.
            _gkReportAchievement(gameObjectName, achievementId, stepId);
        }

        public override void ShowAchievementsUIGameService()
        {
            _gkShowAchievementsUI(gameObjectName);
        }

        public override void SubmitScoreGameService(string leaderboardId, long score)
        {
            _gkReportScore(gameObjectName, leaderboardId, score);
        }

        public override void ShowLeaderboardUIGameService(string leaderboardId)
        {
            // The leaderboard id is not passed. The native function takes only the object name.
            _gkShowLeaderboardUI(gameObjectName);
        }

        public override string GetPlayerGameService()
        {
            // Returns whatever string the native side builds for the local player.
            return _gkLocalPlayer(gameObjectName);
        }
        
        public override void InitFb(string appId)
        {
        }
        
        public override void AuthorizeFb(string scope)
        {
        }
    }
}
