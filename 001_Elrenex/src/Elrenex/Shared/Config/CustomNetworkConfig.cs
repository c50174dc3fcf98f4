/*
 * Copies the session text field into FusionConfigInfo.worldId on the shared network config
 * whenever the user finishes editing it.
 */
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Features.Server;
using Elrenex.Shared.Config.Network;
using VContainer;
using Elrenex.Core.ElrenexApiSdk;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Elrenex.Shared.Config
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class CustomNetworkConfig : MonoBehaviour
    {
        [SerializeField]
        private TMP_InputField _tmpInputField_Session;
        
        [Inject]
        [SerializeField]
        private ElrenexNetworkConfig _elrenexNetworkConfig;
        
        private void Awake()
        {
            _tmpInputField_Session.onEndEdit.AddListener(OnEndEdit);
        }

        /// <summary>
        /// The handler reads the field's text rather than its argument; both hold the edited value.
        /// </summary>
        private void OnEndEdit(string seasonName)
        {
            _elrenexNetworkConfig.FusionConfigInfo.worldId = _tmpInputField_Session.text;
        }
    }
}
