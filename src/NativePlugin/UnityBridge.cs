/*
 * Routes game-code calls to one platform implementation of NativePlugin, chosen on first use, and
 * routes the platform's answers back to C# events. UnityBridge's static methods forward to that
 * implementation, and some of them check settings or VK initialisation state first. Results come
 * back as messages sent by method name to the "UnityBridge" GameObject. The matching OnXxx methods
 * parse the JSON payloads and raise static delegates. The editor stub and the WebGL class answer
 * most calls at once with empty or failing results, so callback-driven flows still finish where
 * there is no native code.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Events;

namespace Plugins.NativePlugin {
    /// <summary>
    /// Editor-side implementation whose methods do nothing or raise the failure or empty-result
    /// delegate at once, so code waiting on a callback is not left hanging.
    /// </summary>
    public class NativePluginEditorStub : NativePlugin {
        public NativePluginEditorStub(string gameObjectName) : base(gameObjectName) { }

        public override void Init() { }

        public override void PresentLocalNotificationNow(string title, string text) { }
        public override void ScheduleLocalNotification(string title, string text, int delay) { }
        public override void CancelAllLocalNotifications() { }
        public override void ClearLocalNotifications() { }

        /// <summary>
        /// Invokes the static delegate directly instead of going through the
        /// OnStoreInitializeFailed message, so UnityBridge.products is left as it was.
        /// </summary>
        public override void InitStore(string json) {
            UnityBridge.onStoreInitializeFailed?.Invoke();
        }

        public override void InitiatePurchase(string productId) {}
        
        [Obsolete("Deprecated", true)]
        public override void RestorePurchase(string productId) { }
        public override void RestoreNonConsumablePurchases() {
            // A new empty array rather than null, so handlers can read Length or loop without a
            // null check.
            UnityBridge.onPurchasesNonConsumableRestored?.Invoke(new Purchase[0]);
        }
        public override void GetNextConsumablePurchase(string previousSku, string previousToken) {
            // Always failing with "stub" means a caller that walks consumables one by one stops
            // after the first request.
            UnityBridge.onPurchaseGetNextFailed?.Invoke("stub");
        }
        public override int GetStoreId() { return (int) StoreType.None; }
        /// <summary>
        /// ulong.MaxValue means any free-space check passes in the editor.
        /// </summary>
        public override ulong AvailableInternalSize() { return ulong.MaxValue; }
        public override void ShowAppUpdateDialog() {
            UnityBridge.onAppUpdateResult?.Invoke();
        }

        public override void InitVk(string appId, string scope) {
            // Goes through SendMessage to the bridge GameObject, so UnityBridge.OnVkInitialized
            // runs and sets isInitializedVk. This needs the GameObject that Instance creates
            // before it builds this object.
            GameObject.Find(gameObjectName).SendMessage("OnVkInitialized", "stub");
        }
        public override void AuthorizeVk() {
            UnityBridge.onVkAuthorizeFailed?.Invoke();
        }
        public override string GetAccessTokenVk() {
            // Braces are doubled because string.Format treats single braces as placeholders; the
            // result is {"user_id": "", "access_token": ""}.
            return string.Format("{{\"user_id\": \"{0}\", \"access_token\": \"{1}\"}}", string.Empty, string.Empty);
        }
        public override void LogoutVk() {}
        public override bool IsLoggedInVk() { return false; }
        public override void AppRequestVk(string type, string userId, string text, string key) {
            UnityBridge.onVkRequestResult?.Invoke(string.Empty);
        }
        public override void JoinGroupVk(string groupId) {
            UnityBridge.onVkGroupJoined?.Invoke();
        }
        
        public override void ConnectGameService() {}
        public override void DisconnectGameService() { }
        public override bool IsConnectGameService() { return false; }
        public override void UnlockAchievementGameService(string achievementId) { }
        public override void IncrementAchievementGameService(string achievementId, int stepId) { }
        public override void ShowAchievementsUIGameService() { }
        public override void SubmitScoreGameService(string leaderboardId, long score) { }
        public override void ShowLeaderboardUIGameService(string leaderboardId) { }
        /// <summary>
        /// Fixed JSON that playerGameService parses into a Player with id "editor" and an empty
        /// name.
        /// </summary>
        public override string GetPlayerGameService() { return "{\"id\": \"editor\", \"name\": \"\"}"; }

        public override void InitFb(string appId) {
        }

        public override void AuthorizeFb(string scope) {        
        }
    }

    /// <summary>
    /// Browser implementation: store and init calls reach the page through imported functions, and
    /// only when the page URL contains the host that Init checks. All other features give the same
    /// empty answers as the editor stub.
    /// </summary>
    public class NativePluginWebGL : NativePlugin {
        /// <summary>
        /// "__Internal" binds to functions linked into the player build itself rather than to a
        /// separate library.
        /// </summary>
        [DllImport("__Internal")]
        private static extern void _init(string gameObjectName, bool isDebug);
        [DllImport("__Internal")]
        private static extern void _initStore();
        [DllImport("__Internal")]
        private static extern void _initiatePurchase(string productId);

        public NativePluginWebGL(string gameObjectName) : base(gameObjectName) { }

        public override void Init() {
            // Outside that host nothing is called, so the page-side code never receives the game
            // object name or the debug flag.
            if (Application.absoluteURL.Contains("api.vk.com")) {
                _init(gameObjectName, NativePluginSettings.IsDebug);
            }
        }

        public override void PresentLocalNotificationNow(string title, string text) {
        }
        public override void ScheduleLocalNotification(string title, string text, int delay) {
        }
        public override void CancelAllLocalNotifications() {
        }
        public override void ClearLocalNotifications() {
        }

        public override void InitStore(string json) {
            if (Application.absoluteURL.Contains("api.vk.com")) {
                _initStore();
            } else {
                // Off the host, failure is reported at once so store setup does not wait forever.
                UnityBridge.onStoreInitializeFailed?.Invoke();
            }
        }
        public override void InitiatePurchase(string productId) {
            if (Application.absoluteURL.Contains("api.vk.com")) {
                // Off the host no purchase starts and no success or failure callback is raised.
                _initiatePurchase(productId);
            } 
        }
        [Obsolete("Deprecated", true)]
        public override void RestorePurchase(string productId) { }
        public override void RestoreNonConsumablePurchases() {
            UnityBridge.onPurchasesNonConsumableRestored?.Invoke(new Purchase[0]);
        }
        public override void GetNextConsumablePurchase(string previousSku, string previousToken) {
            UnityBridge.onPurchaseGetNextFailed?.Invoke("stub");
        }
        public override int GetStoreId() { return (int) StoreType.None; }
        public override ulong AvailableInternalSize() {
            // Reports zero bytes free, unlike the editor stub's ulong.MaxValue, so free-space
            // checks fail on this platform.
            return 0;
        }

        public override void ShowAppUpdateDialog() {
            UnityBridge.onAppUpdateResult?.Invoke();
        }

        public override void InitVk(string appId, string scope) {
            GameObject.Find(gameObjectName).SendMessage("OnVkInitialized", "stub");
        }
        public override void AuthorizeVk() {
            UnityBridge.onVkAuthorizeFailed?.Invoke();
        }
        public override string GetAccessTokenVk() {
            return string.Format("{{\"user_id\": \"{0}\", \"access_token\": \"{1}\"}}", string.Empty, string.Empty);
        }
        public override void LogoutVk() {}
        public override bool IsLoggedInVk() { return false; }
        public override void AppRequestVk(string type, string userId, string text, string key) {
            UnityBridge.onVkRequestResult?.Invoke(string.Empty);
        }
        public override void JoinGroupVk(string groupId) {
            UnityBridge.onVkGroupJoined?.Invoke();
        }

        public override void ConnectGameService() { }
        public override void DisconnectGameService() { }
        public override bool IsConnectGameService() { return false; }
        public override void UnlockAchievementGameService(string achievementId) { }
        public override void IncrementAchievementGameService(string achievementId, int stepId) { }
        public override void ShowAchievementsUIGameService() { }
        public override void SubmitScoreGameService(string leaderboardId, long score) { }
        public override void ShowLeaderboardUIGameService(string leaderboardId) { }
        public override string GetPlayerGameService() { return "{\"id\": \"editor\", \"name\": \"\"}"; }

        public override void InitFb(string appId) {
        }

        public override void AuthorizeFb(string scope) {
        }
    }

    /// <summary>
    /// Static facade plus message receiver. The static side is used by game code, while the
    /// component instance on the "UnityBridge" GameObject receives the platform's messages by
    /// method name.
    /// </summary>
    public class UnityBridge : MonoBehaviour {
        public delegate void OnStoreInitializedDelegate(NativePlugin.Purchase[] unconsumedPurchases);
        public delegate void OnStoreInitializeFailedDelegate();
        public delegate void OnPurchaseProcessingResultDelegate(NativePlugin.Purchase purchase);
        public delegate void OnPurchaseFailedDelegate(string error);
        public delegate void OnPurchaseHackedDelegate(string error);
        public delegate void OnPurchaseGetNextResultDelegate(NativePlugin.Purchase purchase);
        public delegate void OnPurchaseGetNextFailedDelegate(string error);
        public delegate void OnPurchaseRestoredDelegate(string productId);
        public delegate void OnPurchasesNonConsumableRestoredDelegate(NativePlugin.Purchase[] purchases);
        public delegate void OnPurchaseRestoreFailedDelegate(string error);

        public delegate void OnAppUpdateResultDelegate();

        public delegate void OnVkInitializedDelegate(string result);
        public delegate void OnVkInitializeFailedDelegate(string error);
        public delegate void OnVkAuthorizedDelegate(NativePlugin.AccessToken accessToken);
        public delegate void OnVkAuthorizeFailedDelegate();
        public delegate void OnVkRequestResultDelegate(string result);
        public delegate void OnVkRequestFailedDelegate(string error);
        public delegate void OnVkGroupJoinedDelegate();
        public delegate void OnVkGroupJoinFailedDelegate(string error);

        public delegate void OnGameServiceConnectedDelegate(NativePlugin.Player player);
        public delegate void OnGameServiceConnectFailedDelegate(string error);

        public delegate void OnAchievementUnlockedDelegate();

        /// <summary>
        /// The single platform implementation shared by every static member; it is created lazily
        /// by Instance and never replaced.
        /// </summary>
        private static NativePlugin _instance;

        [Serializable] public class StringEvent : UnityEvent<string> { }
        /// <summary>
        /// Per-component UnityEvent, separate from the static delegates;
        /// NotifierDidFinishWithResult passes its string on to it.
        /// </summary>
        public StringEvent notifierDidFinishWithResult;

        /// <summary>
        /// Each OnXxx message handler checks its delegate for null before invoking it, so having no
        /// subscribers is allowed; += adds further listeners.
        /// </summary>
        public static OnStoreInitializedDelegate onStoreInitialized;
        public static OnStoreInitializeFailedDelegate onStoreInitializeFailed;
        public static OnPurchaseProcessingResultDelegate onPurchaseProcessingResult;
        public static OnPurchaseFailedDelegate onPurchaseFailed;
        public static OnPurchaseHackedDelegate onPurchaseHacked;
        public static OnPurchaseGetNextResultDelegate onPurchaseGetNextResult;
        public static OnPurchaseGetNextFailedDelegate onPurchaseGetNextFailed;
        public static OnPurchaseRestoredDelegate onPurchaseRestored;
        public static OnPurchasesNonConsumableRestoredDelegate onPurchasesNonConsumableRestored;
        public static OnPurchaseRestoreFailedDelegate onPurchaseRestoreFailed;
        public static OnAppUpdateResultDelegate onAppUpdateResult;
        public static OnVkInitializedDelegate onVkInitialized;
        public static OnVkInitializeFailedDelegate onVkInitializeFailed;
        public static OnVkAuthorizedDelegate onVkAuthorized;
        public static OnVkAuthorizeFailedDelegate onVkAuthorizeFailed;
        public static OnVkRequestResultDelegate onVkRequestResult;
        public static OnVkRequestFailedDelegate onVkRequestFailed;
        public static OnVkGroupJoinedDelegate onVkGroupJoined;
        public static OnVkGroupJoinFailedDelegate onVkGroupJoinFailed;

        public static OnGameServiceConnectedDelegate onGameServiceConnected;
        public static OnGameServiceConnectFailedDelegate onGameServiceConnectFailed;

        public static OnAchievementUnlockedDelegate onAchievementUnlocked;

        /// <summary>
        /// Becomes true only when an OnVkInitialized message arrives and false on
        /// OnVkInitializeFailed; every VK call below checks it first.
        /// </summary>
        protected static bool isInitializedVk = false;

        public static NativePlugin.Product[] products {
            // Returns whatever the last OnStoreInitialized or OnStoreInitializeFailed stored on
            // the implementation.
            get { return Instance.products; }
        }

        public static NativePlugin.AccessToken accessTokenVk {
            get {
                // Before VK initialisation, or when the implementation returns null, callers get a
                // default-constructed AccessToken instead of an exception.
                if (isInitializedVk) {
                    string json = Instance.GetAccessTokenVk();
                    if (json != null) {
                        return JsonUtility.FromJson<NativePlugin.AccessToken>(json);
                    }
                }                
                return new NativePlugin.AccessToken();
            }
        }

        public static NativePlugin.Player playerGameService {
            get {
                string json = Instance.GetPlayerGameService();
                if (json != null) {
                    return JsonUtility.FromJson<NativePlugin.Player>(json);
                }
                // A null JSON yields a Player with id "not_connected" and an empty name.
                return new NativePlugin.Player("not_connected", string.Empty);
            }
        }

        /// <summary>
        /// First access creates a GameObject named "UnityBridge" carrying this component and hands
        /// its name to the implementation. That is NativePluginEditor in the editor, the iOS, macOS or
        /// WebGL bridge on those players and the Android bridge everywhere else.
        /// </summary>
        private static NativePlugin Instance {
            get {
                if (_instance == null) {                        
                    // The GameObject's name is handed to the implementation, and platform messages
                    // are addressed to it by that name.
                    GameObject gameObject = new GameObject("UnityBridge");                        
                    gameObject.AddComponent<UnityBridge>();                    
                    // Keeps the message target alive across scene loads; otherwise a later scene
                    // change would destroy it.
                    DontDestroyOnLoad(gameObject);
                    // Checked before platform so that running in the editor always picks the
                    // editor implementation, whatever target is set.
                    if (Application.isEditor) {                          
                        _instance = new NativePluginEditor(gameObject.name);
                    } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
                        _instance = new NativePluginIOS(gameObject.name);
                    } else if (Application.platform == RuntimePlatform.OSXPlayer) {
                        _instance = new NativePluginMacOS(gameObject.name);
                    } else if (Application.platform == RuntimePlatform.WebGLPlayer) {
                        _instance = new NativePluginWebGL(gameObject.name);
                    } else {
                        // Any platform not matched above, not only Android, falls through to this
                        // branch.
                        _instance = new NativePluginAndroid(gameObject.name);
                    }
                    Debug.Log(_instance);
                }
                return _instance;
            }
        }            

        public static void Init() {
            Instance.Init();
        }

        public static void PresentLocalNotificationNow(string title, string text) {
            Instance.PresentLocalNotificationNow(title, text);
        }

        public static void ScheduleLocalNotification(string title, string text, int delay) {
            Instance.ScheduleLocalNotification(title, text, delay);
        }

        public static void CancelAllLocalNotifications() {
            Instance.CancelAllLocalNotifications();
        }

        public static void ClearLocalNotifications(){
            Instance.ClearLocalNotifications();
        }
    
        public static void InitStore(string json) {
            // The JSON is passed on unchanged; its format is defined by the implementations.
            Instance.InitStore(json);
        }

        public static void InitiatePurchase(string productId) {
            Instance.InitiatePurchase(productId);
        }

        /// <summary>
        /// The true argument makes any call site a compile error.
        /// </summary>
        [Obsolete("Deprecated", true)]
        public static void RestorePurchase(string productId) {
            Instance.RestorePurchase(productId);
        }

        public static void RestoreNonConsumablePurchases(){
            Instance.RestoreNonConsumablePurchases();
        }

        public static void GetNextConsumablePurchase(string previousSku, string previousToken) {
            Instance.GetNextConsumablePurchase(previousSku, previousToken);
        }

        public static int GetStoreId() {
            return Instance.GetStoreId();
        }

        public static void ShowAppUpdateDialog() {
            // With update checks off, onAppUpdateResult is still raised at once, so code waiting
            // for it continues.
            if(NativePluginSettings.CheckAppUpdate) {
                Instance.ShowAppUpdateDialog();
            } else {
                if(onAppUpdateResult != null) onAppUpdateResult();
            }            
        }

        public static ulong AvailableInternalSize() {
            return Instance.AvailableInternalSize();
        }

        public static void InitVk() {            
            // Reads the app id and scope from NativePluginSettings at call time, so those settings
            // must be filled in before this call.
            Instance.InitVk(NativePluginSettings.VkId, NativePluginSettings.VkScope);
        }

        public static void AuthorizeVk() {
            // Before initialisation, callers get the failure delegate at once instead of silence.
            if (isInitializedVk) {
                Instance.AuthorizeVk();
            } else {
                if (onVkAuthorizeFailed != null) {
                    onVkAuthorizeFailed();
                }
            }
        }

        public static void LogoutVk(){
            if (isInitializedVk) {
                Instance.LogoutVk();
            }
        }

        public static bool IsLoggedInVk(){
            // Returns false without touching the implementation until initialisation has
            // succeeded.
            if (!isInitializedVk) return false;
            return Instance.IsLoggedInVk();
        }

        public static void AppRequestVk(string type, string userId, string text, string key){
            if (isInitializedVk) {
                Instance.AppRequestVk(type, userId, text, key);
            } else {
                // Unlike AuthorizeVk, this failure path passes a fixed message string.
                if (onVkRequestFailed != null) onVkRequestFailed("vksdk not initialized");
            }
        }

        public static void JoinGroupVk(string groupId){
            if (isInitializedVk) {
                Instance.JoinGroupVk(groupId);
            } else {
                if (onVkGroupJoinFailed != null) onVkGroupJoinFailed("vksdk not initialized");
            }
        }

        public static void ConnectGameService() {
            Instance.ConnectGameService();
        }

        public static void DisconnectGameService() {
            Instance.DisconnectGameService();
        }

        public static bool IsConnectGameService() {            
            return Instance.IsConnectGameService();
        }

        public static void UnlockAchievementGameService(string achievementId) {
            Instance.UnlockAchievementGameService(achievementId);
        }

        public static void SubmitScoreGameService(string leaderboardId, long score) {
            Instance.SubmitScoreGameService(leaderboardId, score);
        }
        
        public static void IncrementAchievementGameService(string achievementId, int stepId) {
            Instance.IncrementAchievementGameService(achievementId, stepId);
        }
        
        public static void ShowAchievementsUIGameService() {
            Instance.ShowAchievementsUIGameService();
        }

        public static void ShowLeaderboardUIGameService(string leaderboardId) {
            Instance.ShowLeaderboardUIGameService(leaderboardId);
        }

        public static void InitFb(string appId) {
            Instance.InitFb(appId);
        }

        public static void AuthorizeFb(string scope) {
            Instance.AuthorizeFb(scope);
        }
    
        public void NotifierDidFinishWithResult(string result) {
            // Forwards the message string unchanged to any listeners of the UnityEvent.
            if( notifierDidFinishWithResult != null ) notifierDidFinishWithResult.Invoke( result );
        }
    
    
        public void OnStoreInitialized(string json) {
            NativePlugin.Inventory inventory = JsonUtility.FromJson<NativePlugin.Inventory>(json);
            // Products are stored before the delegate runs, so handlers can already read
            // UnityBridge.products.
            Instance.products = inventory.products;
            if (onStoreInitialized != null) {                    
                onStoreInitialized(inventory.purchases);
            } 
        }

        public void OnStoreInitializeFailed(string error) {
            // Resets to an empty array so readers do not keep seeing products from an earlier
            // successful initialisation.
            Instance.products = new NativePlugin.Product[0];
            if (onStoreInitializeFailed != null) {
                onStoreInitializeFailed();
            } 
        }

        public void OnPurchaseProcessingResult(string json) {
            // JsonUtility fills only the fields whose names match the JSON keys; missing keys keep
            // their defaults.
            NativePlugin.Purchase purchase = JsonUtility.FromJson<NativePlugin.Purchase>(json);
            if (onPurchaseProcessingResult != null) {
                onPurchaseProcessingResult(purchase);
            }
        }

        public void OnPurchaseHacked(string error) {
            if (onPurchaseHacked != null) {
                onPurchaseHacked(error);
            }
        }
    
        public void OnPurchaseFailed(string error) {
            if (onPurchaseFailed != null) {
                onPurchaseFailed(error);
            }
        }

        public void OnPurchaseGetNextResult(string json) {
            NativePlugin.Purchase purchase = JsonUtility.FromJson<NativePlugin.Purchase>(json);
            if (onPurchaseGetNextResult != null) {
                onPurchaseGetNextResult(purchase);
            }
        }

        public void OnPurchaseGetNextFailed(string error) {
            if (onPurchaseGetNextFailed != null) {
                onPurchaseGetNextFailed(error);
            }
        }

        public void OnPurchaseRestored(string productId) {
            if (onPurchaseRestored != null) {
                onPurchaseRestored(productId);
            }
        }

        public void OnPurchasesNonConsumableRestored(string json) {
            NativePlugin.Inventory inventory = JsonUtility.FromJson<NativePlugin.Inventory>(json);
            // Reads purchases.Length before raising the delegate, so the payload's purchases array
            // must be present.
            Debug.Log("INVENTORY :" + inventory.purchases.Length);
            if (onPurchasesNonConsumableRestored != null) {
                onPurchasesNonConsumableRestored(inventory.purchases);
            }
        }

        public void OnPurchaseRestoreFailed(string error) {
            if (onPurchaseRestoreFailed != null) {
                onPurchaseRestoreFailed(error);
            }
        }

        public void OnAppUpdateResult(string result) {
            if(onAppUpdateResult != null) onAppUpdateResult();
        }

        public void OnVkInitialized(string result){
            // Must be set before the delegate runs, so handlers can call AuthorizeVk and the other
            // VK methods straight away.
            isInitializedVk = true;
            if (onVkInitialized != null) onVkInitialized(result);
        }

        public void OnVkInitializeFailed(string error){
            // Clears the flag, so a failed re-initialisation turns the VK methods back into their
            // failure paths.
            isInitializedVk = false;
            if (onVkInitializeFailed != null) onVkInitializeFailed(error);
        }

        public void OnVkAuthorized(string json){
            NativePlugin.AccessToken accessToken = JsonUtility.FromJson<NativePlugin.AccessToken>(json);
            if (onVkAuthorized != null) onVkAuthorized(accessToken);
        }

        public void OnVkAuthorizeFailed(string error){
            // The error text is dropped because this delegate takes no arguments.
            if (onVkAuthorizeFailed != null) onVkAuthorizeFailed();
        }

        public void OnVkRequestResult(string result){
            if (onVkRequestResult != null) onVkRequestResult(result);
        }

        public void OnVkRequestFailed(string error){
            if (onVkRequestFailed != null) onVkRequestFailed(error);
        }

        /// <summary>
        /// The only message handler without a string parameter.
        /// </summary>
        public void OnVkGroupJoined(){
            if (onVkGroupJoined != null) onVkGroupJoined();
        }

        public void OnVkGroupJoinFailed(string error){
            if (onVkGroupJoinFailed != null) onVkGroupJoinFailed(error);
        }

        public void OnGameServiceConnected(string json){            
            // Logs the raw payload before parsing, which helps when the Player fields come back
            // empty.
            Debug.Log("OnGameServiceConnected json [" + json + "]" );     
            NativePlugin.Player player = JsonUtility.FromJson<NativePlugin.Player>(json);
            if (onGameServiceConnected != null) {
                onGameServiceConnected(player);            
            }
        }

        public void OnGameServiceConnectFailed(string error) {            
            if (onGameServiceConnectFailed != null) {
                onGameServiceConnectFailed(error);
            }
        }

        /// <summary>
        /// The result string is ignored; subscribers only learn that an unlock happened.
        /// </summary>
        public void OnAchievementUnlocked(string result) {
            if (onAchievementUnlocked != null) {
                onAchievementUnlocked();
            }
        }
    }
}
