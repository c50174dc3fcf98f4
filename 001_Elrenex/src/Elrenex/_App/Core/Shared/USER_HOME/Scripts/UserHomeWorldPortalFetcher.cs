/*
 * Turns scene objects whose names start with portalNamePrefix into portals to trending worlds once
 * the user home finishes loading. When EnvironmentManager.OnUserHomeLoadDone fires, a scene scan
 * rebuilds goPortals, portalTexts and portalTriggers. SetupPortal gives each matching object a
 * trigger collider, a PortalTrigger and a title text, then hides it. Trending worlds are then
 * fetched and paired with portals by list index, and each portal that gets a valid world is shown.
 * Entering a portal locks the camera, looks up the world's full data and sends the join request.
 * Start must have run before the fetch so the clients taken from the parent UserHomeLoader are
 * set.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Elrenex._App.Shared.IN_GAME_DATA.Scripts.Environments;
using Elrenex.Core.API;
using VContainer;
using Unity.Mathematics;
using Elrenex.Features.Client.Runner;
using Elrenex.Service.Interaction;
using Elrenex.Shared.Datas;
using TMPro;
using Elrenex.Service.Avatar;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Shared.Config.Network;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.XR.Interaction.Toolkit;

namespace Elrenex._App.Core.Shared.USER_HOME.Scripts
{
    public partial class UserHomeWorldPortalFetcher : MonoBehaviour
    {
        [Header("Portal Target Settings")]
        [Tooltip("The name prefix to find portal objects in the scene.")]
        public string portalNamePrefix = "Elrenex_BFX_Portal";
        
        [Tooltip("The font asset to use for the portal text. Assign 'Quicksand-Light SDF' here.")]
        public TMP_FontAsset portalFont; 

        /// <summary>
        /// Filled by SetupPortal in scan order. Index i here matches index i in portalTriggers, and
        /// in portalTexts when every portal yields a TextMeshPro.
        /// </summary>
        public List<GameObject> goPortals = new List<GameObject>();

        [Tooltip("Array of cached portal TextMeshPro components.")]
        public List<TextMeshPro> portalTexts = new List<TextMeshPro>();

        [Tooltip("Array of cached PortalTrigger components.")]
        public List<PortalTrigger> portalTriggers = new List<PortalTrigger>();

        private InteractionServiceClient _interactionServiceClient;
        private JoinWorldRequester _joinWorldRequester;
        /// <summary>
        /// Maps each trigger to the world it currently leads to. Its keys also record which
        /// triggers already carry a handler, so a rescan never subscribes the same trigger twice.
        /// </summary>
        private readonly Dictionary<PortalTrigger, WorldSocial> _portalWorlds = new Dictionary<PortalTrigger, WorldSocial>();
        private void Start()
        {
            // Both clients come from the nearest UserHomeLoader on this object or a parent.
            // Without one, GetComponentInParent returns null and these lines throw.
            _interactionServiceClient = GetComponentInParent<UserHomeLoader>().InteractionServiceClient;
            _joinWorldRequester = GetComponentInParent<UserHomeLoader>().JoinWorldRequester;
        }

        private void OnEnable()
        {
            // Setup runs on every home load while this component is enabled. OnDisable removes the
            // handler so the static event does not call a disabled or destroyed fetcher.
            EnvironmentManager.OnUserHomeLoadDone += FetchAndSetupPortals;
        }
        private void OnDisable()
        {
            EnvironmentManager.OnUserHomeLoadDone -= FetchAndSetupPortals;
        }
        [ContextMenu("GetTrendingPortals")]
        public async Task<List<WorldSocial>> GetTrendingWorldData()
        {
            try
            {
                var response = await _interactionServiceClient
                    .GetTrendingWorldsAsync(limit: 6, offset: 0);

                if (response != null)
                {
                    return response.Data.Data;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("[UserHome] Failed to fetch Trending world data: " + ex.Message);
            }
            return new List<WorldSocial>();
        }


        
        private void FetchAndSetupPortals()
        {
            // Fresh lists drop the portals from an earlier load before the rescan.
            goPortals = new List<GameObject>();
            portalTexts = new List<TextMeshPro>();
            portalTriggers = new List<PortalTrigger>();
            // 1. Scan all objects in the scene for names starting with the portal prefix
            Transform[] allTransforms = FindObjectsOfType<Transform>();
            // FindObjectsOfType returns only active objects, so portals must be active when the
            // event fires. Matches are appended in the order it returns them, and that order
            // decides which portal receives which world.
            foreach (var t in allTransforms)
            {
                if (t.name.StartsWith(portalNamePrefix))
                {
                    SetupPortal(t.gameObject, portalTexts, portalTriggers);
                }
            }
            
            // Started without awaiting, since it is async void. FetchAndSetupPortals returns
            // before the worlds arrive, and the portals stay hidden until then.
            SetTrendingWorldData();
        }

        private async void SetTrendingWorldData()
        {
            var worlds = await GetTrendingWorldData();

            // Portals and worlds pair by index. With 8 portals and 6 worlds, portals 0 to 5 get
            // worlds 0 to 5 and the loop breaks at i = 6, leaving portals 6 and 7 hidden.
            for (int i = 0; i < goPortals.Count; i++)
            {
                if (i >= worlds.Count)
                    break;

                var worldData = worlds[i];

                // A world lacking a name or id is skipped and its portal stays hidden. The next
                // portal still takes the next world, not this one.
                if (worldData == null || string.IsNullOrEmpty(worldData.Name) || string.IsNullOrEmpty(worldData.WorldId))
                    continue;

                goPortals[i].SetActive(true);
                portalTexts[i].SetText(worldData.Name);

                // Each trigger gets one handler; later calls only replace the world it joins.
                var trigger = portalTriggers[i];
                if (!_portalWorlds.ContainsKey(trigger))
                {
                    // The lambda reads _portalWorlds when the player enters, not when it is
                    // subscribed, so it joins the latest world assigned to this trigger.
                    trigger.onPortalPlayerEnter += () => OnPortalEnter(_portalWorlds[trigger]);
                }
                _portalWorlds[trigger] = worldData;
            }
        }

        /// <summary>
        /// Runs as async void from the trigger event, so the frame in which the player enters does
        /// not wait for the lookup.
        /// </summary>
        private async void OnPortalEnter(WorldSocial worldSocialData)
        {
            // The camera is locked before the world lookup and is unlocked again if the lookup
            // throws.
            if (HardwareComponentReferences.Instance != null)
            {
                HardwareComponentReferences.Instance.lockCameraPlayer = true;
            }

            WorldData worldInfo;
            try
            {
                worldInfo = await _joinWorldRequester.GetWorldInfoById(worldSocialData.WorldId);
            }
            catch (Exception ex)
            {
                // A failed lookup drops the join and the player stays in the home space.
                Debug.LogError("[UserHome] Failed to fetch world info: " + ex.Message);
                if (HardwareComponentReferences.Instance != null)
                {
                    HardwareComponentReferences.Instance.lockCameraPlayer = false;
                }
                return;
            }

            // On this success path the camera lock set above is left on; only the failed lookup
            // releases it here.
            _joinWorldRequester.SendJoinWorldRequest(worldInfo);
        }

        /// <summary>
        /// Appends the portal to goPortals, and its trigger and text to the passed lists. It reuses
        /// any Collider, PortalTrigger or PortalText child already present, so repeated loads do
        /// not stack components.
        /// </summary>
        private void SetupPortal(GameObject portalGo, List<TextMeshPro> textsList, List<PortalTrigger> triggersList)
        {
            goPortals.Add(portalGo);
            // A. Ensure Collider is configured as a Trigger
            Collider col = portalGo.GetComponent<Collider>();
            if (col == null)
            {
                // If no collider exists, add a sphere collider sized to the portal's typical radius
                col = portalGo.AddComponent<SphereCollider>();
                ((SphereCollider)col).radius = 1.08f;
            }
            // An existing collider of any shape is switched to a trigger, so the player passes
            // through and OnTriggerEnter fires instead of a collision.
            col.isTrigger = true;

            // B. Attach PortalTrigger script to detect player entry
            PortalTrigger trigger = portalGo.GetComponent<PortalTrigger>();
            if (trigger == null)
            {
                trigger = portalGo.AddComponent<PortalTrigger>();
            }
            triggersList.Add(trigger);
            
            
            // C. Create/Locate text element for the title
            Transform textTransform = portalGo.transform.Find("PortalText");
            TextMeshPro tmp = null;
            // A new title is created at textOffset under the portal, reading "Portal", centered,
            // at size 2.6. An existing PortalText child keeps its text and layout and only has its
            // font replaced.
            if (textTransform == null)
            {
                GameObject textGo = new GameObject("PortalText");
                textGo.transform.SetParent(portalGo.transform, false);
                textGo.transform.localPosition = textOffset;
                textGo.transform.localRotation = Quaternion.identity;

                tmp = textGo.AddComponent<TextMeshPro>();
                tmp.text = "Portal";
                tmp.alignment = TextAlignmentOptions.Center;
                tmp.fontSize = 2.6f;
                
                // Assign custom font if provided in inspector
                if (portalFont != null)
                {
                    tmp.font = portalFont;
                }

                RectTransform rt = textGo.GetComponent<RectTransform>();
                if (rt != null)
                {
                    rt.sizeDelta = new Vector2(3.3f, 0.65f);
                }
            }
            else
            {
                tmp = textTransform.GetComponent<TextMeshPro>();
                if (tmp != null && portalFont != null)
                {
                    tmp.font = portalFont;
                }
            }
            
            // A PortalText child without a TextMeshPro adds nothing to textsList, so that list can
            // be shorter than goPortals.
            if (tmp != null)
            {
                textsList.Add(tmp);
            }
        
            // Stays hidden until SetTrendingWorldData assigns it a world.
            portalGo.SetActive(false);
        }
    }
}
