/*
 * Writes "v " plus the application version into a TextMeshPro label once at Start, optionally
 * followed by a configured name, which goes on its own line when the linebreak flag is set.
 */
using UnityEngine;
using TMPro;

namespace CyreNor.ApplicationDeployment
{
    public class VersionNumberText : MonoBehaviour
    {
        [Header("Config")]
        [SerializeField] private string _versionName = "Scramble: Battle of Britain";
        [SerializeField] private bool _appendVersionName = true;
        [SerializeField] private bool _linebreakForVersionName = true;

        [Header("Reference")]
        [SerializeField] private TextMeshProUGUI _versionNumberText;

        /// <summary>
        /// With version 1.4 and both flags on this yields "v 1.4", a newline, then the name; with
        /// the append flag off the linebreak flag has no effect.
        /// </summary>
        private string BuildString => "v " + Application.version + 
                                      (_appendVersionName ?
                                          ((_linebreakForVersionName ? "\n" : "") + _versionName) :
                                          "");

        private void Start()
        {
            SetString();
        }

        private void SetString()
        {
            if (_versionNumberText != null) _versionNumberText.text = BuildString;
        }
    }
}
