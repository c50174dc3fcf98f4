/*
 * Lets a tester pick a region and a fixed test world before connecting. Awake builds a
 * region-to-worlds table in code and spawns one toggle per region in a toggle group. It also hides
 * the region and world panels until the enable toggle is switched on. That toggle writes its state
 * into FusionConfigInfo.isSelectServer on the injected network config. Picking a region rebuilds
 * the world buttons, and clicking one asks ClientRunner to join that world in that region. After a
 * login response with the toggle on, the picker joins the user home in the selected region and
 * shows that region's worlds.
 */
using System.Collections.Generic;
using System.Linq;
using Elrenex.Api.Auth.Types;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Features.Client.Runner;
using Elrenex.Shared.Datas;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using TMPro;

namespace Elrenex.Shared.Config
{
    /// <summary>
    /// Pairs a display name with the world id that is passed to ClientRunner when its button is
    /// clicked; names repeat across regions, so only the id tells worlds apart.
    /// </summary>
    public class CustomHardCodeWorld
    {
        public string Name;
        public string WorldId;

        public CustomHardCodeWorld(string name, string worldId)
        {
            Name = name;
            WorldId = worldId;
        }
    }

    //This script is used to select the server when connecting to the PRIVATE network
    //This script will process the data and call ClientRunner to connect to the PRIVATE network
    [Injectable(Scope.CLIENT_ROOT)]
    public class ServerPickerForTest : MonoBehaviour
    {
        [SerializeField]
        private Toggle _tgEnableCustomServer;
        
        [SerializeField]
        private GameObject _goScrollViewListWorld;
        [SerializeField]
        private GameObject _goListRegion;
        [SerializeField]
        private Toggle _tgRegionPrefab;
        [SerializeField]
        private ToggleGroup _tgGroupRegion;
        [SerializeField]
        private Button _btnSelectServerPrefab;
        [SerializeField]
        private Transform _worldContentParent;
        [Inject]
        private ElrenexApi _elrenexApi;
        [Inject]
        private ClientRunner _clientRunner;
        [Inject]
        private Elrenex.Shared.Config.Network.ElrenexNetworkConfig _elrenexNetworkConfig;
        /// <summary>
        /// Filled once in Awake; region names are keys, so adding the same region twice would throw
        /// ArgumentException.
        /// </summary>
        private Dictionary<string, List<CustomHardCodeWorld>> _dicWorldByRegion = new Dictionary<string, List<CustomHardCodeWorld>>();
        /// <summary>
        /// Starts as the first key the dictionary yields and is replaced whenever a region toggle
        /// turns on; login uses it even if the user never touched a region toggle.
        /// </summary>
        [SerializeField]
        private string _selectedRegion;
        
        /// <summary>
        /// The table must be filled before LoadWorldDataToUi, because that method makes one toggle
        /// per key and picks the default region from the keys.
        /// </summary>
        private void Awake()
        {
            _goListRegion.SetActive(false);
            _goScrollViewListWorld.SetActive(false);
            _tgEnableCustomServer.onValueChanged.AddListener(OnEnableCustomServer);
             
            LoadHardCodeWorldData();
            LoadWorldDataToUi();
        }
        
        /// <summary>
        /// Copies the toggle's starting value into the config, since onValueChanged only fires on
        /// later changes.
        /// </summary>
        private void Start()
        {
            _elrenexApi.HandleLoginResponse += OnLoginSuccessful;
            _elrenexNetworkConfig.FusionConfigInfo.isSelectServer = _tgEnableCustomServer.isOn;
        }

        private void LoadHardCodeWorldData()
        {
            //Region Americas
            var worldA1 = new CustomHardCodeWorld("Test-01", "85daff4f-f13c-4590-a9d9-92ce673c8615");
            var worldA2 = new CustomHardCodeWorld("Test-02", "da9306fa-a3b2-4549-b7a5-429d6d93e4ef");
            //Region Europe
            var worldB1 = new CustomHardCodeWorld("Test-01", "c9ba326d-0b38-4626-b771-3fc0c02a94e0");
            var worldB2 = new CustomHardCodeWorld("Test-02", "d0fce3ae-a9ba-46db-8049-1f9a68796231");
            //Region Africa
            var worldC1 = new CustomHardCodeWorld("Test-01", "d9596e30-6faa-41d3-99c7-01f43364e496");
            var worldC2 = new CustomHardCodeWorld("Test-02", "290ebc66-1655-43e3-9483-894b79b10bab");
            //Region Asia
            var worldD1 = new CustomHardCodeWorld("Test-01", "b540d696-1b5e-48d9-8004-bd22faf6e382");
            var worldD2 = new CustomHardCodeWorld("Test-02", "1bc5e7b7-256d-46a9-b334-93c69a615279");
            
            //Add data
            _dicWorldByRegion.Add("Americas", new List<CustomHardCodeWorld>() {worldA1, worldA2});
            _dicWorldByRegion.Add("Europe", new List<CustomHardCodeWorld>() {worldB1, worldB2});
            _dicWorldByRegion.Add("Africa", new List<CustomHardCodeWorld>() {worldC1, worldC2});
            _dicWorldByRegion.Add("Asia", new List<CustomHardCodeWorld>() {worldD1, worldD2});
        }
        
        /// <summary>
        /// The prefab is hidden so only the clones show; each clone joins _tgGroupRegion so at most
        /// one region is on at a time.
        /// </summary>
        private void LoadWorldDataToUi()
        {
            _tgRegionPrefab.gameObject.SetActive(false);
            foreach (var regionName in _dicWorldByRegion.Keys)
            {
                var tgRegion = Instantiate(_tgRegionPrefab, _tgGroupRegion.transform);
                tgRegion.gameObject.SetActive(true);
                tgRegion.group = _tgGroupRegion;
                tgRegion.GetComponentInChildren<TextMeshProUGUI>().SetText(regionName);
                // The toggle reports both on and off changes; regionName is a fresh variable per
                // loop pass, so each toggle carries its own region.
                tgRegion.onValueChanged.AddListener(isOn =>
                {
                    OnRegionSelected(isOn, regionName);
                });
            }
            // With an empty table this is null, and a later lookup with it would fail.
            _selectedRegion = _dicWorldByRegion.Keys.FirstOrDefault();
        }
        
        /// <summary>
        /// Only the toggle turning on acts; the off event from the toggle that the group switches
        /// off is ignored, so the list is built once per switch.
        /// </summary>
        private void OnRegionSelected(bool isOn, string regionName)
        {
            if (isOn)
            {
                _selectedRegion = regionName;
                LoadListWorldByRegion(_selectedRegion);
            }
        }

        private void LoadListWorldByRegion(string regionName)
        {
            // An unknown region only logs an error and leaves the current buttons as they are.
            if (_dicWorldByRegion.TryGetValue(regionName, out var listWorldHardCode))
            {
                ShowListWorld(regionName, listWorldHardCode);
            }
            else
            {
                LogHelper.LogError($"Region [{regionName}] not found any data ");
            }
        }

        /// <summary>
        /// Buttons are rebuilt on every call, so switching from Americas to Europe replaces the two
        /// Americas buttons with two Europe buttons labelled like "[Test-01] - [id]".
        /// </summary>
        private void ShowListWorld(string regionName, List<CustomHardCodeWorld> listWorldHardCode)
        {
            // The template button is hidden so only the clones below show as choices.
            _btnSelectServerPrefab.gameObject.SetActive(false);
            ClearAllWorldContent();
            foreach (CustomHardCodeWorld worldData in listWorldHardCode)
            {
                var btnJoinSession = Instantiate(_btnSelectServerPrefab, _worldContentParent);
                btnJoinSession.gameObject.SetActive(true);
                btnJoinSession.onClick.RemoveAllListeners();
                btnJoinSession.onClick.AddListener(() =>
                {
                    JoinWorld(regionName, worldData.WorldId);
                });
                btnJoinSession.GetComponentInChildren<TextMeshProUGUI>().SetText($"[{worldData.Name}] - [{worldData.WorldId}]");
            }
        }
        
        /// <summary>
        /// Keeps the first child under _worldContentParent and destroys all the others; index only
        /// moves from 0 to 1, so every later child is destroyed.
        /// </summary>
        private void ClearAllWorldContent()
        {
            var index = 0;
            foreach (Transform childTransform in this._worldContentParent)
            {
                if (index == 0)
                {
                    index++;
                    continue;
                }
                // Destroy takes effect at the end of the frame, so changing the children while
                // iterating does not disturb the loop.
                Destroy(childTransform.gameObject);
            }
        }

        /// <summary>
        /// Shows or hides the region list and keeps isSelectServer in step with the toggle.
        /// </summary>
        private void OnEnableCustomServer(bool isEnable)
        {
            _goListRegion.SetActive(isEnable);
            _elrenexNetworkConfig.FusionConfigInfo.isSelectServer = isEnable;
        }

        /// <summary>
        /// Subscribed to the API's login response in Start; when the toggle is off the normal
        /// connect flow is left untouched.
        /// </summary>
        private void OnLoginSuccessful(UserCredential userCredential)
        {
            if(_tgEnableCustomServer.isOn == false)return;
            _goScrollViewListWorld.SetActive(true);
            // The join request is sent before the world list is built, so the user lands in their
            // home while the buttons appear.
            JoinUserHomeWithRegion(_selectedRegion);
            LoadListWorldByRegion(_selectedRegion);
        }

        /// <summary>
        /// If the join fails, the callback makes the world list visible again so another world can
        /// be chosen.
        /// </summary>
        private void JoinWorld(string region, string worldId)
        {
            _clientRunner.JoinCustomWorld(region, worldId, onJoinFailed: () =>
            {
                _goScrollViewListWorld.SetActive(true);
            });
        }
        
        /// <summary>
        /// Public so other code can trigger the same home join that login uses.
        /// </summary>
        public void JoinUserHomeWithRegion(string region)
        {
            _clientRunner.JoinUserHomeWithRegion(region);
        }
    }
}
