/*
 * Keeps the analytics switch, debug flag and base URL on one lazily made instance whose serialized
 * fields the static properties read and write. A value set through a property therefore lasts for
 * the whole process and is seen by every later reader.
 */
using UnityEngine;

namespace Plugins.Report {
    public class AnalyticsSettings : ScriptableObject {
        private const string SettingsAssetName = "AnalyticsSettings";

        private static AnalyticsSettings _instance;

        [SerializeField]
        private bool _isEnable = true;
        [SerializeField]
        private bool _isDebug = false;
        [SerializeField]
        private string _baseUrl = string.Empty;

        public static AnalyticsSettings Instance {
            get {
                // The asset is looked for only while no instance is cached. If it is missing, a
                // fresh instance with the field defaults (enabled, not debug, empty URL) is made
                // and kept.
                if (_instance == null) {
                    _instance = Resources.Load(SettingsAssetName) as AnalyticsSettings;
                    if (_instance == null) {
                        _instance = CreateInstance<AnalyticsSettings>();
                    }
                }
                return _instance;
            }
        }

        public static bool IsEnable {
            get {
                return Instance._isEnable;
            }
            set {
                Instance._isEnable = value;
            }
        }

        public static bool IsDebug {
            get {
                return Instance._isDebug;
            }
            set {
                Instance._isDebug = value;
            }
        }

        public static string BaseUrl {
            get {
                return Instance._baseUrl;
            }
            set {
                Instance._baseUrl = value;
            }
        }
    }
}
