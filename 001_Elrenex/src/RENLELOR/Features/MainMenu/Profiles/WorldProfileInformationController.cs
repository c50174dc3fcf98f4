/*
 * Fills the world panel of the profile screen. On enable it subscribes to the profile controller's
 * view-change event and, if the last viewed profile was the user's own, shows the current world
 * from client storage. When the viewed profile changes, it loads that profile asynchronously, then
 * its world, and pushes the result into the view model. OnDisable drops the subscription.
 */
using System;
using Elrenex.Core.Ioc;
using Elrenex.Service.Worlds;
using Elrenex.Shared.DataStorage;
using Elrenex.Service.Profile;
using Elrenex.Shared.Datas;
using UnityEngine;
using UnityWeld.Binding;
using VContainer;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Injectable(Scope.CLIENT_ROOT)]
    [Binding]
    public class WorldProfileInformationController : MonoBehaviour
    {
        /// <summary>
        /// Starts true and changes only on view changes, so its value persists across disable and
        /// enable and decides whether InitializeCurrentAvatar does anything.
        /// </summary>
        private bool m_IsMyProfile = true;
        [Inject] private WorldServiceClient _worldServiceClient;
        [Inject] private ClientDataStorage _clientDataStorage;

        [Inject] private ProfileServiceClient _profileServiceClient;

        [SerializeField] private WorldProfileInformationViewModel _worldProfileInformationViewModel;
        [SerializeField] private ProfileController _profileController;

        private WorldData currentWorldData;

        private void OnEnable()
        {
            // Removing the handler before adding it keeps exactly one subscription, even if the
            // handler was still attached.
            _profileController.OnChangedViewProfile -= OnOnChangedViewProfile;
            _profileController.OnChangedViewProfile += OnOnChangedViewProfile;
            InitializeCurrentAvatar();
        }

        private void InitializeCurrentAvatar()
        {
            if (!m_IsMyProfile)
            {
                Debug.LogWarning("[ProfileInfor] This is'nt my profile!");
                return;
            }
            var initialWorldData = _clientDataStorage.GetCurrentWorld();
    
            if (initialWorldData != null)
            {
                SetDataViewModel(initialWorldData);
            }
            else
            {
                Debug.LogWarning("[ProfileInfor] Current world data is null. Skipping view model update.");
            }
        }

        private void OnDisable()
        {
            _profileController.OnChangedViewProfile -= OnOnChangedViewProfile;
        }

        /// <summary>
        /// async void, so every await sits inside the try: a failed profile or world request is
        /// logged with the id and does not propagate. A null profile or world stops early with a
        /// warning. This path calls SetData directly, leaving currentWorldData and SpriteSelected
        /// as they were.
        /// </summary>
        private async void OnOnChangedViewProfile(long id, bool isMyProfile)
        {
            Debug.Log("[ProfileInfor] OnOnChangedViewProfile id = " + id + ", isMyProfile =  " + isMyProfile);

            m_IsMyProfile = isMyProfile;
            try
            {
                var profileData = await _profileServiceClient.GetProfileByID(id.ToString());

                if (profileData == null || profileData.Data == null)
                {
                    Debug.LogWarning($"[ProfileInfor] Profile data for ID {id} is null or invalid. Skipping world data fetch.");
                    return;
                }
                // Only an empty id is reported here; the world lookup still runs with it.
                if (profileData.Data.VrWorldId == "")
                {
                    Debug.LogWarning($"[ProfileInfor] VrWorldId of Profile {id} is null");
                }

                var worldData = await _worldServiceClient.GetWorldByID(profileData.Data.VrWorldId);

                if (worldData == null)
                {
                    Debug.LogWarning($"[ProfileInfor] World data for VrWorldId {profileData.Data.VrWorldId} is null. Skipping view model update.");
                    return;
                }

                _worldProfileInformationViewModel.SetData(worldData);
            }
            catch (Exception e)
            {
                Debug.LogError($"[ProfileInfor] Error fetching profile or world data for ID {id}: {e.Message}");
            }
        }

        /// <summary>
        /// Stores the world and resets the highlight sprite to normal before refreshing the bound
        /// fields.
        /// </summary>
        private void SetDataViewModel(WorldData worldData)
        {
            if (worldData == null)
            {
                Debug.LogWarning("[ProfileInfor] Attempted to set null world data on view model.");
                return;
            }
            currentWorldData = worldData;
            _worldProfileInformationViewModel.SpriteSelected = _worldProfileInformationViewModel.spriteNormal;
            _worldProfileInformationViewModel.SetData(currentWorldData);
        }
    }
}
