/*
 * Drives the profile screen: it loads the signed-in user's profile when enabled, shows it through
 * the profile view model, and lets the user open other users' profiles and step back through
 * FriendSelectionHistory. ViewUserProfile fetches profile data and friend-type data, and
 * UpdateViewProfile pushes them to the view model and raises OnChangedViewProfile. OnNextProfile
 * records the profile on screen and its toggle index before navigating, and OnBackProfile takes an
 * entry back out, restores its toggle and raises OnBackToProfile once the view is updated.
 * ResetProfile, which also handles the edit view model's save, clears the history and returns to
 * the first toggle and the top of the scroll.
 */
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Core.Ioc;
using Elrenex.Core.ElrenexApiSdk;
using Elrenex.Service.Avatar;
using Elrenex.Service.Avatar.Types;
using Elrenex.Service.Profile;
using Elrenex.Shared.DataStorage;
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using VContainer;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class ProfileController : MonoBehaviour
    {
        [Header("Component Reference")]
        [SerializeField]
        private ProfileViewModel _profileViewModel;
        [SerializeField]
        private ProfileEditViewModel _profileEditViewModel;
        [SerializeField]
        private ProfileSearchController _profileSearchController;
        [SerializeField]
        private ToggleGroupHandler toggleGroup;

        [Header("UI Elements")]
        [SerializeField]
        private Button _btnBackProfile;
        [SerializeField]
        private Scrollbar _scrollbar;

        [Inject]
        private ElrenexApi _elrenexApi;
        [Inject]
        private ClientDataStorage _clientDataStorage;
        [Inject]
        private FriendSelectionHistory _friendSelectionHistory;
        [Inject]
        private FriendServiceClient _friendServiceClient;
        [Inject]
        private ProfileServiceClient _profileServiceClient;

        /// <summary>
        /// Profile shown on screen; OnNextProfile parses its UserId into a history entry, so it
        /// must be set before navigation starts.
        /// </summary>
        private ProfileData currentUserProfile;

        /// <summary>
        /// Signed-in user's profile, filled asynchronously in OnEnable; GetValidUserId and
        /// UpdateViewProfile read its UserId, so they rely on that load having finished.
        /// </summary>
        private ProfileData localUserProfile;

        /// <summary>
        /// Last selected toggle, stored with each history entry so that going back can reselect the
        /// same tab.
        /// </summary>
        private int _toggleIndex;

        public ProfileData CurrentUserView => currentUserProfile;

        public bool IsLocalProfile => _profileViewModel.IsMyProfile;

        /// <summary>
        /// Raised with the parsed user id and whether it belongs to the signed-in user, after the
        /// view model has been updated.
        /// </summary>
        public event Action<long, bool> OnChangedViewProfile;

        public event Action<FriendSelectionHistory.PanelState, string> OnBackToProfile;

        private void Awake()
        {
            RegisterEvents();
            SetupCurrentAvatarData();
        }

        private void OnEnable()
        {
            // The request is not awaited, so ResetProfile on the next line runs with whatever
            // localUserProfile holds at that moment; UpdateViewProfile skips a null profile.
            SetupLocalUserProfileData();
            ResetProfile(localUserProfile);
            
            void SetupLocalUserProfileData()
            {
                SetupProfile();
                async void SetupProfile()
                {
                    try
                    {
                        ProfileData profile = await _profileServiceClient.GetProfile();
                        localUserProfile = profile;
                        _profileViewModel.SetupData(localUserProfile, true, "none");
                        // Set after the view model so that later navigation records the local user
                        // as the starting point.
                        currentUserProfile = localUserProfile;
                    }
                    catch (Exception e)
                    {
                        Debug.LogError(e);
                    }
                }
            }
        }


        private void OnDestroy()
        {
            UnregisterEvents();
        }

        private void RegisterEvents()
        {
            _profileEditViewModel.OnSave += ResetProfile;
            toggleGroup.OnToggleSelected.AddListener(OnToggleSelected);
            _btnBackProfile.onClick.AddListener(OnBackProfile);
        }

        private void UnregisterEvents()
        {
            if (_profileViewModel != null)
            {
                _profileEditViewModel.OnSave -= ResetProfile;
            }

            toggleGroup.OnToggleSelected.RemoveListener(OnToggleSelected);
            _btnBackProfile.onClick.RemoveAllListeners();
        }

        /// <summary>
        /// Runs without being awaited from Awake; a failed request is only logged.
        /// </summary>
        private async void SetupCurrentAvatarData()
        {
            try
            {
                var avatar = await _elrenexApi.AvatarServiceClient.GetCurrentAvatarAsync();
                _elrenexApi.AvatarServiceClient.SetCurrentAvatar(avatar);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        public async Task ViewUserProfile(long userId)
        {
            // Id -1 stands for the signed-in user and is replaced by that user's id.
            long userIdToUse = GetValidUserId(userId);

            var profileData = await GetProfileData(userIdToUse);
            var userShortData = await GetTypeUser(userIdToUse);
            // The two requests run one after another; a null profile keeps the previous
            // currentUserProfile and leaves the view unchanged.
            currentUserProfile = profileData ?? currentUserProfile;

            UpdateViewProfile(profileData, userShortData);
        }
        
        private void UpdateViewProfile(ProfileData profileData, UserShortData userShortData = null)
        {
            if (profileData != null)
            {
                bool isLocalProfile = profileData.UserId == localUserProfile.UserId;
                // The back button is visible only when the history's current entry has an id other
                // than -1.
                _btnBackProfile.gameObject.SetActive(_friendSelectionHistory.GetCurrentEntry().Id != -1);
                UpdateViewModelData(profileData, isLocalProfile, userShortData);
                // UserId is a string parsed as long here, so a non-numeric id throws.
                OnChangedViewProfile?.Invoke(long.Parse(profileData.UserId), isLocalProfile);
            }
        }

        private void UpdateViewModelData(ProfileData profileData, bool isLocalUser, UserShortData userShortData = null)
        {
            _profileViewModel.SetupData(profileData, isLocalUser, "none");
            // Friend type applies only to other users' profiles and only when the friend service
            // returned data.
            if (!isLocalUser && userShortData != null)
            {
                _profileViewModel.SetUpFriendType(userShortData);
            }
        }


        /// <summary>
        /// Example: while viewing user 42 on toggle 2, opening user 77 stores an entry with Id 42
        /// and ToggleIndex 2, plus the state and category value from the incoming entry, and then
        /// loads 77.
        /// </summary>
        public async void OnNextProfile(FriendSelectionHistory.HistoryEntry historyEntry)
        {
            FriendSelectionHistory.HistoryEntry currentUserHistoryEntry = new()
            {
                Id = long.Parse(currentUserProfile.UserId),
                ToggleIndex = _toggleIndex,
                State = historyEntry.State,
                CaterogiesTypeValue = historyEntry.CaterogiesTypeValue
            };

            _friendSelectionHistory.StoreHistory(currentUserHistoryEntry);
            await ViewUserProfile(historyEntry.Id);
        }

        private async void OnBackProfile()
        {
            FriendSelectionHistory.HistoryEntry historyEntry = _friendSelectionHistory.Back();

            // The toggle is restored before the load, and OnBackToProfile fires only after the
            // await, so listeners see the restored profile.
            toggleGroup.SetToggleGroup(historyEntry.ToggleIndex);

            await ViewUserProfile(historyEntry.Id);

            OnBackToProfile?.Invoke(historyEntry.State, historyEntry.CaterogiesTypeValue);
        }

        /// <summary>
        /// Also serves as the save handler: it hides the edit panel and shows the saved data as the
        /// new starting point with empty history.
        /// </summary>
        private void ResetProfile(ProfileData profileData)
        {
            currentUserProfile = profileData;
            _friendSelectionHistory.ClearHistory();
            _profileEditViewModel.gameObject.SetActive(false);
            UpdateViewProfile(profileData);
            ResetViewProfile();
        }

        public void ResetViewProfile()
        {
            toggleGroup.SetToggleGroup(0);
            // With a Scrollbar's default bottom-to-top direction, a value of 1 is the top end.
            _scrollbar.value = 1f;
        }

        private void OnToggleSelected(string index)
        {
            // The index is read from the group itself; the string argument goes only to the search
            // box.
            _toggleIndex = toggleGroup.SelectedToggleIndex;
            _profileSearchController.SetupSearchBox(index);
        }

        private long GetValidUserId(long userId)
        {
            return (userId != -1) ? userId : long.Parse(localUserProfile.UserId);
        }

        private async Task<UserShortData> GetTypeUser(long userId)
        {
            return await _friendServiceClient.GetUserTypeAsync(userId.ToString());
        }

        private async Task<ProfileData> GetProfileData(long userId)
        {
            var response = await _profileServiceClient.GetProfileByID(userId.ToString());
            // A null response yields a null profile, which ViewUserProfile treats as "keep the
            // current one".
            return response?.Data ?? null;
        }
    }
}
