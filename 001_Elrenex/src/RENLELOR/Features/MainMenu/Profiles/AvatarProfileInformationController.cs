/*
 * Keeps a profile panel's avatar view model filled from the avatar service. On Start it subscribes
 * to the profile controller's view-change event and the service's used-avatar event, then loads
 * the current avatar asynchronously. OnDestroy removes both handlers, so subscribe and unsubscribe
 * must stay paired. Every path ends in the view model's SetData with an avatar taken from the
 * service.
 */
using System;
using Elrenex.Core.Ioc;
using Elrenex.Core.ElrenexApiSdk;
using UnityEngine;
using UnityWeld.Binding;
using VContainer;


namespace RENLELOR.Features.MainMenu.Profiles
{
    [Injectable(Scope.CLIENT_ROOT)]
    [Binding]
    public class AvatarProfileInformationController : MonoBehaviour
    {
        private bool m_IsMyProfile = true;
        [Inject] private ElrenexApi _elrenexApi;
        [SerializeField] private AvatarProfileInformationViewModel _avatarProfileInformationViewModel;
        [SerializeField] private ProfileController _profileController;

        private Elrenex.Service.Avatar.Types.AvatarVersionsResponse currentAvatarData;


        private void Start()
        {
            _profileController.OnChangedViewProfile += OnOnChangedViewProfile;
            _elrenexApi.AvatarServiceClient.OnActionUsedAvatar += SetDataViewModel;
            InitializeCurrentAvatar();
        }

        /// <summary>
        /// async void: it fetches the avatar, stores it in the service, then reads it back, so the
        /// panel shows the copy the service holds. The catch rethrows the failure unchanged.
        /// </summary>
        private async void InitializeCurrentAvatar()
        {
            try
            {
                var initialAvatarData = await _elrenexApi.AvatarServiceClient.GetCurrentAvatarAsync();
                _elrenexApi.AvatarServiceClient.SetCurrentAvatar(initialAvatarData); 
                SetDataViewModel(_elrenexApi.AvatarServiceClient.GetCurrentAvatar());
            }
            catch (Exception)
            {
                throw;
            }
        }

        private void OnDestroy()
        {
            _profileController.OnChangedViewProfile -= OnOnChangedViewProfile;
            _elrenexApi.AvatarServiceClient.OnActionUsedAvatar -= SetDataViewModel;
        }

        /// <summary>
        /// Records whether the viewed profile is the user's own, but ignores the id: the panel
        /// always shows the service's current avatar. Unlike SetDataViewModel, it leaves
        /// SpriteSelected as it was.
        /// </summary>
        private void OnOnChangedViewProfile(long id, bool isMyProfile)
        {
            m_IsMyProfile = isMyProfile;
            var avatar = _elrenexApi.AvatarServiceClient.GetCurrentAvatar();
            _avatarProfileInformationViewModel.SetData(avatar);
        }
        
        /// <summary>
        /// Caches the avatar and resets the highlight sprite to normal before refreshing the bound
        /// fields.
        /// </summary>
        private void SetDataViewModel(Elrenex.Service.Avatar.Types.AvatarVersionsResponse avatarData)
        {
            currentAvatarData = avatarData;
            _avatarProfileInformationViewModel.SpriteSelected = _avatarProfileInformationViewModel.spriteNormal;
            _avatarProfileInformationViewModel.SetData(currentAvatarData);
        }
    }
}
