/*
 * Forwards each operation to the Java class com.galbeto.unitybridge.NativePlugin through Unity's
 * JNI wrappers. Init creates the class handle and calls its static init. Every other call goes
 * through the Java static field "instance", or through one of its sub-objects (notifier,
 * purchaser, vksocial, gameservice). These are looked up again on every access instead of being
 * cached, so they reflect whatever the Java side holds at that moment. Store and storage ids come
 * from NativePluginSettings, and a product list is split by type before it is handed to Java.
 */
using UnityEngine;
using System.Linq;

namespace Plugins.NativePlugin
{
    public class NativePluginAndroid : NativePlugin
    {
        /// <summary>
        /// Assigned in Init, which the base constructor calls, so it is set before any other member
        /// can be used.
        /// </summary>
        private AndroidJavaClass _class;

        public NativePluginAndroid(string gameObjectName) : base(gameObjectName)
        {
        }

        /// <summary>
        /// Reads the static field on every access. Each call therefore costs a JNI lookup here, and
        /// a second lookup in the sub-object properties below.
        /// </summary>
        private AndroidJavaObject instance => _class.GetStatic<AndroidJavaObject>("instance");

        private AndroidJavaObject notifier => instance.Get<AndroidJavaObject>("notifier");

        private AndroidJavaObject purchaser => instance.Get<AndroidJavaObject>("purchaser");
        
        private AndroidJavaObject vksocial => instance.Get<AndroidJavaObject>("vksocial");

        private AndroidJavaObject gameservice => instance.Get<AndroidJavaObject>("gameservice");

        public override void Init()
        {
            _class = new AndroidJavaClass("com.galbeto.unitybridge.NativePlugin");
            // The arguments must match the Java init signature in order: object name, base URL,
            // debug flag.
            _class.CallStatic("init", gameObjectName, NativePluginSettings.BaseUrl, NativePluginSettings.IsDebug);
        }

        public override void PresentLocalNotificationNow(string title, string text)
        {
            notifier.Call("presentLocalNotificationNow", title, text);
        }

        public override void ScheduleLocalNotification(string title, string text, int delay)
        {
            notifier.Call("scheduleLocalNotification", title, text, delay);
        }

        public override void CancelAllLocalNotifications()
        {
            notifier.Call("cancelAllLocalNotifications");
        }

        public override void ClearLocalNotifications()
        {
            notifier.Call("clearLocalNotifications");
        }

        public override void InitStore(string json)
        {
            // Only NonConsumable and Consumable ids are forwarded, so Subscription entries are
            // dropped. For ids [{a,0},{b,1},{c,2}], nc becomes [a], c becomes [b], and c is not
            // sent.
            var productIds = JsonUtility.FromJson<ProductIds>(json);
            var nc = productIds.ids.Where(z => z.type == ProductType.NonConsumable).Select(z => z.id).ToArray();
            var c = productIds.ids.Where(z => z.type == ProductType.Consumable).Select(z => z.id).ToArray();
            // CallStatic on an AndroidJavaObject calls a static method of that object's class. The
            // store's public key from settings goes first, then the two id arrays.
            instance.CallStatic("initStore", NativePluginSettings.PublicKey, nc, c);
        }

        public override void InitiatePurchase(string productId)
        {
            purchaser.Call("initiatePurchase", productId);
        }
        
        [System.Obsolete("Deprecated", true)]
        public override void RestorePurchase(string productId)
        {
            purchaser.Call("restorePurchase", productId);
        }

        public override void RestoreNonConsumablePurchases()
        {
            purchaser.Call("restoreNonConsumablePurchases");
        }

        public override void GetNextConsumablePurchase(string previousSku, string previousToken)
        {
            purchaser.Call("getNextConsumablePurchase", previousSku, previousToken);
        }

        public override int GetStoreId()
        {
            // Comes from project settings, not from the device, so it only changes when
            // NativePluginSettings.AndroidStore changes.
            return (int) NativePluginSettings.AndroidStore;
        }

        public override ulong AvailableInternalSize()
        {
            // Java returns a signed long for the space at persistentDataPath, and the cast
            // reinterprets it as ulong.
            return (ulong) instance.CallStatic<long>("availableInternalSize", Application.persistentDataPath);
        }

        public override void ShowAppUpdateDialog()
        {
            instance.Call("showAppUpdateDialog");
        }
        

        public override void InitVk(string appId, string scope)
        {
            instance.CallStatic("initVk", appId, scope);
        }
        
        public override void AuthorizeVk()
        {
            vksocial.Call("authorize");
        }
        
        public override void AppRequestVk(string type, string userId, string text, string key)
        {
            vksocial.Call("sendRequest", type, userId, text, key);
        }
        
        public override void JoinGroupVk(string groupId)
        {
            vksocial.Call("joinGroup", groupId);
        }

        public override void LogoutVk()
        {
            vksocial.Call("logout");
        }
        
        public override bool IsLoggedInVk()
        {
            return vksocial.Call<bool>("isLoggedIn");
        }
        
        public override string GetAccessTokenVk()
        {
            return vksocial.Call<string>("currentToken");
        }

        public override void ConnectGameService()
        {
            instance.CallStatic("connectGameService");
        }

        public override void DisconnectGameService()
        {
            instance.CallStatic("disconnectGameService");
        }

        public override bool IsConnectGameService()
        {
            return instance.CallStatic<bool>("isConnectGameService");
        }

        public override void UnlockAchievementGameService(string achievementId)
        {
            // The game-service calls below do nothing when the Java gameservice field is null. The
            // property is read twice per call, once for the check and once for the call.
            if (gameservice != null)
                gameservice.Call("unlockAchievement", achievementId);
        }

        public override void IncrementAchievementGameService(string achievementId, int stepId)
        {
            if (gameservice != null)
                gameservice.Call("incrementAchievement", achievementId, stepId);
        }

        public override void ShowAchievementsUIGameService()
        {
            if (gameservice != null)
                gameservice.Call("showAchievementsUI");
        }
        
        public override void SubmitScoreGameService(string leaderboardId, long score)
        {
            if (gameservice != null)
                gameservice.Call("submitScore", leaderboardId, score);
        }

        public override void ShowLeaderboardUIGameService(string leaderboardId)
        {
            if (gameservice != null)
                gameservice.Call("showLeaderboardUI", leaderboardId);
        }

        /// <summary>
        /// Returns the Java string unchanged. The Editor and macOS bridges return a JSON object
        /// with id and name in its place.
        /// </summary>
        public override string GetPlayerGameService()
        {
            return gameservice.Call<string>("getPlayer");
        }
        
        public override void InitFb(string appId)
        {
        }
        
        public override void AuthorizeFb(string scope)
        {
        }
    }
}
