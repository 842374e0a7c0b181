/*
 * Holds the abstract base for per-platform native bridges, plus the data shapes used to exchange
 * JSON with native code: products, purchases, product id lists, tokens, player and app version.
 * Subclasses override every operation, covering local notifications, store purchases, VK login and
 * requests, game-service achievements and leaderboards, and Facebook. The constructor stores the
 * GameObject name and then calls the virtual Init. C# runs a derived class's field initializers
 * before this base constructor, but runs its constructor body after it. So an override of Init
 * must not rely on anything set in a derived constructor body.
 */
using UnityEngine;
using System;

namespace Plugins.NativePlugin
{
    public abstract class NativePlugin
    {
        /// <summary>
        /// Set in the constructor before Init runs, so every override of Init and every later call
        /// can pass it to native code.
        /// </summary>
        protected string gameObjectName;
        public Product[] products;
        
        public enum ProductType
        {
            NonConsumable,
            Consumable,
            Subscription
        }
        
        public enum StoreType
        {
            None,
            AppleAppStore,
            GooglePlay,
            ChinaStore
        }

        /// <summary>
        /// Serializable so JsonUtility can fill it. Field names are the JSON keys, so snake_case
        /// names such as price_amount must match the incoming JSON exactly.
        /// </summary>
        [Serializable]
        public struct Product
        {
            public string productId;
            public string type;
            public string price;
            public float price_amount;
            public string price_currency_code;
            public string title;
            public string description;
        }

        /// <summary>
        /// Built either from JSON or from the running app. The parameterless form takes the store
        /// id from UnityBridge.GetStoreId and the version from Application.version, and leaves url
        /// and dateAt null.
        /// </summary>
        public class AppVersion
        {
            public int storeId;
            public string version;
            public string url;
            public string dateAt;

            public AppVersion(string jsonString)
            {
                // FromJsonOverwrite only sets the fields present in the JSON. Missing keys keep
                // their defaults, so storeId stays 0 and the strings stay null.
                JsonUtility.FromJsonOverwrite(jsonString, this);
            }

            public AppVersion()
            {
                storeId = UnityBridge.GetStoreId();
                version = Application.version;
            }
            
            public string toJson ()
            {
                return JsonUtility.ToJson(this);
            }
        }

        [Serializable]
        public struct Purchase
        {
            public string orderId;
            public string productId;
            public string token;
            public long time;
        }
        
        /// <summary>
        /// Wrapper object that lets JsonUtility read a list. It expects JSON shaped like
        /// {"ids":[{"id":"x","type":1}]}, where the enum type is read as its integer value: 0
        /// NonConsumable, 1 Consumable, 2 Subscription.
        /// </summary>
        [Serializable]
        public class ProductIds
        {
            public System.Collections.Generic.List<ProductId> ids;
        }
        
        [Serializable]
        public class ProductId
        {
            public string id;
            public ProductType type;

            /// <summary>
            /// Prints only the id, and the trailing newline puts each entry on its own line when
            /// several are joined.
            /// </summary>
            public override string ToString()
            {
                return $"productId:{id}\n";
            }
        }
        
        public class Player
        {
            public string id;
            public string name;

            public Player(string id, string name)
            {
                this.id = id;
                this.name = name;
            }
        }
        
        /// <summary>
        /// Field names follow the token JSON keys. The Editor bridge builds a token string using
        /// only user_id and access_token.
        /// </summary>
        public struct AccessToken
        {
            public string user_id;
            public string email;
            public string access_token;
            public string expires_in;
            public long created;
        }

        public struct Inventory
        {
            public Product[] products;
            public Purchase[] purchases;
        }
        
        public abstract void Init();
        public abstract void PresentLocalNotificationNow(string title, string text);
        public abstract void ScheduleLocalNotification(string title, string text, int delay);
        public abstract void CancelAllLocalNotifications();
        public abstract void ClearLocalNotifications();
        public abstract void InitStore(string json);
        public abstract void InitiatePurchase(string productId);
        
        /// <summary>
        /// Obsolete with error set to true, so any code that calls RestorePurchase fails to
        /// compile. Subclasses still have to declare the override.
        /// </summary>
        [Obsolete("Deprecated", true)]
        public abstract void RestorePurchase(string productId);
        
        public abstract void RestoreNonConsumablePurchases();
        /// <summary>
        /// Returns nothing. In the implementations shown, the answer comes back through UnityBridge
        /// callbacks, or through the native side.
        /// </summary>
        public abstract void GetNextConsumablePurchase(string previousSku, string previousToken);
        public abstract int GetStoreId();
        public abstract UInt64 AvailableInternalSize();
        public abstract void ShowAppUpdateDialog();
        public abstract void InitVk(string appId, string scope);
        public abstract void AuthorizeVk();
        public abstract string GetAccessTokenVk();
        public abstract void LogoutVk();
        public abstract bool IsLoggedInVk();
        public abstract void AppRequestVk(string type, string userId, string text, string key);
        public abstract void JoinGroupVk(string groupId);
        public abstract void ConnectGameService();
        public abstract void DisconnectGameService();
        public abstract bool IsConnectGameService();
        public abstract void UnlockAchievementGameService(string achievementId);
        public abstract void IncrementAchievementGameService(string achievementId, int stepId);
        public abstract void ShowAchievementsUIGameService();
        public abstract void SubmitScoreGameService(string leaderboardId, long score);
        public abstract void ShowLeaderboardUIGameService(string leaderboardId);
        public abstract string GetPlayerGameService();
        public abstract void InitFb(string appId);
        public abstract void AuthorizeFb(string scope);
        
        /// <summary>
        /// Init runs here, so every subclass is initialised as soon as it is constructed, with no
        /// separate call needed.
        /// </summary>
        public NativePlugin(string gameObjectName)
        {
            this.gameObjectName = gameObjectName;
            Init();
        }
    }
}
