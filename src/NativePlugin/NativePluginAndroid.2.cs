using System;
using UnityEngine;

namespace Plugins.NativePlugin {

    /// <summary>
    /// Android side. Every call goes through one Java bridge object, created on first use.
    /// </summary>
    public class NativePluginAndroid : NativePlugin {
        
        private static AndroidJavaObject _plugin;
        /// <summary>
        /// Created once and kept in a static. The first access also calls init with the bridge, the
        /// current Unity activity and publicKey, so whichever method runs first pays that cost and
        /// needs the activity to exist.
        /// </summary>
        private static AndroidJavaObject Plugin {
            get {
                if (_plugin == null) {
                    _plugin = new AndroidJavaObject("net.veldetia.plugins.PluginBridge");
                    using (AndroidJavaClass activityClazz = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                        AndroidJavaObject activity = activityClazz.GetStatic<AndroidJavaObject>("currentActivity");                      
                        _plugin.Call("init", _plugin, activity, publicKey);
                    }
                }
                return _plugin;
            }
        }
    
        public NativePluginAndroid(string gameObjectName) : base(gameObjectName) {}

        public override void PresentLocalNotificationNow(string title, string text) {
            
            NativeNotifierHelper.PresentLocalNotificationNow( title, text );
            
        }

        public override void ScheduleLocalNotification(string title, string text, int delay) {

            // Each scheduled notification gets the next id from a counter kept in PlayerPrefs, so
            // ids stay distinct across restarts. Saving at once keeps the counter if the app is
            // killed. Example: stored 4 means this notification uses id 4 and 5 is stored.
            int id = PlayerPrefs.GetInt("scheduleLocalNotificationId", 0);
            NativeNotifierHelper.ScheduleLocalNotification( title, text, delay, id++ );
            PlayerPrefs.SetInt ("scheduleLocalNotificationId", id);
            PlayerPrefs.Save();
            
        }

        public override void CancelAllLocalNotifications() {

            NativeNotifierHelper.CancelAllLocalNotifications();
                                                         
        }

        public override void ClearLocalNotifications() {

            NativeNotifierHelper.ClearLocalNotifications();
            
        }
    
        public override void InitStore(string json) {
            CallPluginWithJson("initStore", json, UnityBridge.onStoreInitializeFailed);
        }
        public override void InitiatePurchase(string productId) {
            Plugin.Call("initiatePurchase", productId);
        }
        [Obsolete("Deprecated", true)]
        public override void RestorePurchase(string productId) {
            Plugin.Call("restorePurchase", productId);
        }
        public override void RestoreNonConsumablePurchases() {
            Plugin.Call("restoreNonConsumablePurchases");
        }
        public override void GetNextConsumablePurchase(string previousSku, string previousToken) {
            Plugin.Call("getNextConsumablePurchase", previousSku, previousToken);
        }
        public override int GetStoreId() {
            return Plugin.Call<int>("getStoreId");
        }

        public override ulong AvailableInternalSize() {
            // The Java side returns a signed long. Convert.ToUInt64 throws OverflowException if it
            // is negative.
            return Convert.ToUInt64(Plugin.Call<long>("getAvailableInternalSize"));
        }

        public override void ShowAppUpdateDialog() {
            Plugin.Call("checkAppUpdate");
        }

        public override void InitVk(string appId, string scope) {
            // Needs Google Play services. Without them failure is reported at once and the Java
            // method is not called; ConnectGameService below does the same.
            if (Plugin.Call<bool>("isGooglePlayServicesAvailable")) {
                Plugin.Call("initVk", appId, scope);
            } else {
                UnityBridge.onVkInitializeFailed("GooglePlayServices not found");
            }
            
        }

        public override void AuthorizeVk() {
            Plugin.Call("loginVk");
        }

        public override string GetAccessTokenVk() {
            return Plugin.Call<string>("getAccessTokenVk");
        }

        public override void LogoutVk() {
            Plugin.Call("logoutVk");
        }

        public override bool IsLoggedInVk() {
            return Plugin.Call<bool>("isLoggedInVk");
        }

        public override void AppRequestVk(string type, string userId, string text, string key) {
            Plugin.Call("appRequestVk", type, userId, text, key);
        }

        public override void JoinGroupVk(string groupId) {
            Plugin.Call("joinGroupVk", groupId);
        }

        public override void ConnectGameService() {
            if (Plugin.Call<bool>("isGooglePlayServicesAvailable")) {
                Plugin.Call("connectGameService");
            } else {
                UnityBridge.onGameServiceConnectFailed("GooglePlayServices not found");
            }
        }

        public override void DisconnectGameService() {
            Plugin.Call("disconnectGameService");
        }

        public override bool IsConnectGameService() {
            return Plugin.Call<bool>("isConnectGameService");
        }

        public override void UnlockAchievementGameService(string achievementId) {
            Plugin.Call("unlockAchievementGameService", achievementId);
        }

        public override void IncrementAchievementGameService(string achievementId, int stepId) {
            Plugin.Call("incrementAchievementGameService", achievementId, stepId);
        }

        public override void ShowAchievementsUIGameService() {
            Plugin.Call("showAchievementsUIGameService");
        }

        public override void SubmitScoreGameService(string leaderboardId, long score) {
            // The score goes to the Java side as its decimal string, not as a long.
            Plugin.Call("submitScoreGameService", leaderboardId, "" + score);
        }

        public override void ShowLeaderboardUIGameService(string leaderboardId) {
            Plugin.Call("showLeaderboardUIGameService", leaderboardId);            
        }

        public override string GetPlayerGameService() {
            return Plugin.Call<string>("getPlayerGameService");
        }

        public override void InitFb(string appId) {
        }

        public override void AuthorizeFb(string scope) {        
        }
    }
}
