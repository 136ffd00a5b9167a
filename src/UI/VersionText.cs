using UnityEngine;
using TMPro;
using Grammarian.Brirelin;

namespace Grammarian.UI {
    [RequireComponent(typeof(TMP_Text))]
    public class VersionText : MonoBehaviour {
        private void OnEnable() {
            UpdateText();
        }

        /// <summary>
        /// Without an brirelin API or with a local version of zero or less the label reads "version X";
        /// otherwise the local version is appended, e.g. "version 1.2|7". Any exception leaves the
        /// text unchanged.
        /// </summary>
        public void UpdateText() {
            try {
                var runtimeBrirelinAPI = RuntimeBrirelinAPI.GetActiveObject();
                if (runtimeBrirelinAPI == null || runtimeBrirelinAPI.LocalVersion <= 0) {
                    GetComponent<TMP_Text>().text = string.Format("version {0}", Application.version);
                } else {
                    GetComponent<TMP_Text>().text = string.Format("version {0}|{1}", Application.version, runtimeBrirelinAPI.LocalVersion);
                }
            } catch {

            }
        }
    }
}
