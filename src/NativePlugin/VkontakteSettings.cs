using UnityEngine;

namespace Plugins.NativePlugin {
    /// <summary>
    /// The VK user id and access token that the editor answers with, in place of the SDK.
    /// </summary>
    public class VkontakteSettings : ScriptableObject {
        [SerializeField]
        private string _userEditor = string.Empty;
        [SerializeField]
        private string _tokenEditor = string.Empty;

        public string GetUserEditor() {
            return _userEditor;
        }

        public string GetTokenEditor() {
            return _tokenEditor;
        }
    }
}
