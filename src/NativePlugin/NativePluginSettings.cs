using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Plugins.NativePlugin {
    public class NativePluginSettings : ScriptableObject {
        public const string VK_IOS_SDK_VERSION = "1.4.6";
        public const string VK_Android_SDK_VERSION = "1.6.8";
        public const string PLUGIN_VERSION = "1.0.5";

        public enum EnvironmentType {
            Development,
            Production
        }
        
        private static readonly Dictionary<EnvironmentType, string> baseUrls = new Dictionary<EnvironmentType, string> {
            {EnvironmentType.Development, "https://sm4.galbeto.com/scripts_dev/"},
            {EnvironmentType.Production, "https://sm4.galbeto.com/scripts/"}
        }; 
        private  const string SettingsAssetName = "NativePluginSettings";
        private const string SettingsPath = "Plugins/NativePlugin/Resources";
        private const string SettingsAssetExtension = ".asset";

        private static NativePluginSettings _instance;        
    
        [SerializeField]
        private string _vkId = string.Empty;        
        [SerializeField]
        private string _vkScope = string.Empty;        
        [Header("Android")]
        [SerializeField]
        private NativePlugin.StoreType _androidStore = NativePlugin.StoreType.GooglePlay;        
        [SerializeField]
        private string _publicKey = string.Empty;
        [Header("iOS")]
        [SerializeField]
        private NativePlugin.StoreType _iOSStore = NativePlugin.StoreType.AppleAppStore;
        [SerializeField]
        private string _iTunesAppId = string.Empty;
        [SerializeField]
        private string _sharedSecret = string.Empty;
        [SerializeField]
        private bool _checkAppUpdate = false;
        [SerializeField]
        private bool _isDebug = false;
        [SerializeField]
        private EnvironmentType _environment = EnvironmentType.Development;

        public static NativePluginSettings Instance {
            get {
                if (_instance == null) {
                    _instance = Resources.Load(SettingsAssetName) as NativePluginSettings;
                    if (_instance == null) {
                        _instance = CreateInstance<NativePluginSettings>();                        
                    }
                }
                return _instance;
            }
        }                      

        public static bool CheckAppUpdate {
            get {
                return Instance._checkAppUpdate;
            }
            set {
                if (Instance._checkAppUpdate != value) {
                    Instance._checkAppUpdate = value;
                    DirtyEditor();
                }
            }
        }

        public static bool IsDebug {
            get {
                return Instance._isDebug;
            }
            set {
                if (Instance._isDebug != value) {
                    Instance._isDebug = value;
                    DirtyEditor();
                }
            }
        }

        public static string PublicKey {
            get {
                return Instance._publicKey;
            }
            set {
                if (Instance._publicKey != value) {
                    Instance._publicKey = value;
                    DirtyEditor();
                }
            }
        }

        public static NativePlugin.StoreType IOSStore {
            get {
                return Instance._iOSStore;
            }
            set {
                if (Instance._iOSStore != value) {
                    Instance._iOSStore = value;
                    DirtyEditor();
                }
            }
        }

        public static NativePlugin.StoreType AndroidStore {
            get {
                return Instance._androidStore;
            }
            set {
                if (Instance._androidStore != value) {
                    Instance._androidStore = value;
                    DirtyEditor();
                }
            }
        }

        public static EnvironmentType Environment {
            get {
                return Instance._environment;
            }
            set {
                if (Instance._environment != value) {
                    Instance._environment = value;
                    DirtyEditor();
                }
            }
        }

        public static string VkId {
            get {
                return Instance._vkId;
            }
            set {
                if (Instance._vkId != value) {
                    Instance._vkId = value;
                    DirtyEditor();
                }
            }
        }

        public static string VkScope {
            get {
                return Instance._vkScope;
            }
            set {
                if (Instance._vkScope != value) {
                    Instance._vkScope = value;
                    DirtyEditor();
                }
            }
        }

        public static string BaseUrl {
            get { return baseUrls[Instance._environment]; }
        }

        public static string SharedSecret {
            get {
                return Instance._sharedSecret;
            }
            set {
                if (Instance._sharedSecret != value) {
                    Instance._sharedSecret = value;
                    DirtyEditor();
                }
            }
        }

        public static string ITunesAppId {
            get {
                return Instance._iTunesAppId;
            }
            set {
                if (Instance._iTunesAppId != value) {
                    Instance._iTunesAppId = value;
                    DirtyEditor();
                }
            }
        }           
        
        private static void DirtyEditor() {
#if UNITY_EDITOR
            UnityEditor.EditorUtility.SetDirty(Instance);
            UnityEditor.EditorUtility.SetDirty(UnityEditor.AssetDatabase.LoadAssetAtPath<NativePluginSettings>("Assets/" + SettingsPath + "/" + SettingsAssetName + SettingsAssetExtension));
            UnityEditor.AssetDatabase.SaveAssets();
#endif
        }
    }
}
