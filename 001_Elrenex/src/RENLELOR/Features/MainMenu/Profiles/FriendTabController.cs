/*
 * Drives the friends tab of a profile. On enable it shows a loading popup, then fetches up to four
 * friend categories from the friend service one after another and hands the non-empty ones to the
 * overview controller, after which the loading popup closes. Choosing a category, or returning
 * through ProfileController.OnBackToProfile, switches to a single-category list built from a fetch
 * with limit and offset 0. The four category name constants serve both as display names and as
 * keys that pick the service call. Requests and blocked users are fetched only for the local
 * player's profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Core.Ioc;
using Elrenex.Service.Profile;
using ElrenexApi = Elrenex.Core.ElrenexApiSdk.ElrenexApi;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;
using VContainer;
using static RENLELOR.Features.MainMenu.FriendSelectionHistory;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Binding]
    [Injectable(Scope.CLIENT_ROOT)]
    public class FriendTabController : BaseTabController
    {
        [Inject] private FriendServiceClient friendServiceClient;
        
        /// <summary>
        /// Exposed through ProfileController; the fetching and the back-to-profile subscription use
        /// the inherited profileController field.
        /// </summary>
        [SerializeField] private ProfileController _profileController;
        [SerializeField] private UIFriendCategoriesController _uiFriendCategoriesController;
        [SerializeField] private UIFriendCategoriesListController _uiFriendCategoriesListController;
        
        public ProfileController ProfileController => _profileController;
        /// <summary>
        /// These strings are both the TypeName shown for each category and the cases matched in
        /// GetFriendTemplatesForCategory, so renaming one changes both.
        /// </summary>
        const string ACTIVE = "Active";
        const string INACTIVE = "Inactive";
        const string REQUESTS_RECEIVED = "Requests received";
        const string BLOCKED_USERS = "Blocked Users";

        protected override void SetupTab()
        {
            SetViewUIFriendCategoriesController();
        }
        
        private void SetViewUIFriendCategoriesController()
        {
            // The popup is hidden only in SetupDataCategories, after all four fetches end; the
            // loading call is not awaited, so this method returns while fetching continues.
            ShowLoadingCentreWindowPopup(true);

            ShowContainerCategories();
            
            SetupFriendCategoriesData();
        }

        protected override void Start()
        {
            base.Start();
            // Base Start runs first to hook the back button; the matching unsubscription is in
            // OnDestroy.
            profileController.OnBackToProfile += OnBackToProfile;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            profileController.OnBackToProfile -= OnBackToProfile;
        }

        private async void OnBackToProfile(PanelState state, string index)
        {
            try
            {
                // Categories reloads the whole overview; CategoryList treats index as the category
                // name, so it must equal one of the four constants to select a fetch.
                if (state == PanelState.Categories)
                {
                    ShowContainerCategories();
                    SetupFriendCategoriesData();
                }
                else if (state == PanelState.CategoryList)
                {
                    var categoryName = index;
                    // No limit is passed, so this uses the defaults of 0 for limit and offset
                    // rather than the cap of 6 used by the overview.
                    var friendListTemplatesData = await GetFriendTemplatesForCategory(index);
                    var friendCategoryViewModel = new FriendCategoryViewModel(categoryName, friendListTemplatesData);
                    SetDataCategoriesList(friendCategoryViewModel);
                }
            }
            catch (Exception e)
            {

                // Rethrown from an async void handler, so the code raising OnBackToProfile cannot
                // catch it.
                throw;
            }
        }
        
        protected override void OnBackToMainTab()
        {
            ShowContainerCategories();
        }
        
        public async void SetupFriendCategoriesData()
        {
            // Each fetch is awaited before the next, so categories appear in call order; null or
            // empty results are left out, giving zero to four categories.
            var categories = new List<FriendCategoryViewModel>();
            
            // Active friends (limit 6)
            var activeFriends = await GetFriendTemplatesForCategory(ACTIVE, 6);
            if (activeFriends != null && activeFriends.Count > 0)
            {
                categories.Add(new FriendCategoryViewModel(ACTIVE, activeFriends));
            }
            
            // Inactive friends (limit 6)
            var inactiveFriends = await GetFriendTemplatesForCategory(INACTIVE, 6);
            if (inactiveFriends != null && inactiveFriends.Count > 0)
            {
                categories.Add(new FriendCategoryViewModel(INACTIVE, inactiveFriends));
            }
            
            // Users with friend requests (limit 6)
            var requestsReceived = await GetFriendTemplatesForCategory(REQUESTS_RECEIVED, 6);
            if (requestsReceived != null && requestsReceived.Count > 0)
            {
                // Trims to at most six: a result of 9 keeps the first 6, and a result of 4 keeps
                // all 4. Active and inactive results are added without this trim.
                var limitedRequests = requestsReceived.GetRange(0, Mathf.Min(6, requestsReceived.Count));
                categories.Add(new FriendCategoryViewModel(REQUESTS_RECEIVED, limitedRequests));
            }
            
            // Blocked users (limit 6)
            var blockedUsers = await GetFriendTemplatesForCategory(BLOCKED_USERS, 6);
            if (blockedUsers != null && blockedUsers.Count > 0)
            {
                var limitedBlockedUsers = blockedUsers.GetRange(0, Mathf.Min(6, blockedUsers.Count));
                categories.Add(new FriendCategoryViewModel(BLOCKED_USERS, limitedBlockedUsers));
            }

            // Runs even when no category was added, which empties the overview and still hides the
            // loading popup.
            SetupDataCategories(categories);
        }

        private async Task<List<UserShortData>> GetFriendTemplatesForCategory(string categoryName, int limit = 0, int offset = 0)
        {
            var friendListTemplatesData = new UserShortListData();
            
            // Each case picks a service call by category and by whether the profile is the local
            // player's; other users' profiles use the by-ID variant with CurrentUserView.UserId.
            switch (categoryName)
            {
                // Active maps to the "online" status and Inactive to "offline".
                case ACTIVE:
                    if (profileController.IsLocalProfile)
                    {
                        friendListTemplatesData = await friendServiceClient.GetListFriendsShortAsync("online", limit, offset);
                    }
                    else
                    {
                        friendListTemplatesData = await friendServiceClient.GetListFriendsShortByIDAsync(profileController?.CurrentUserView?.UserId,"online", limit, offset);
                    }
                    break;

                case INACTIVE:
                    if (profileController.IsLocalProfile)
                    {
                        friendListTemplatesData = await friendServiceClient.GetListFriendsShortAsync("offline", limit, offset);
                    }
                    else
                    {
                        friendListTemplatesData = await friendServiceClient.GetListFriendsShortByIDAsync(profileController.CurrentUserView.UserId,"offline", limit, offset);
                    }
                    
                    break;

                case REQUESTS_RECEIVED:
                    // There is no by-ID branch here, so for another user's profile the result
                    // stays the freshly created UserShortListData.
                    if (profileController.IsLocalProfile)
                    {
                        friendListTemplatesData = await friendServiceClient.GetListFriendShortRequests(limit, offset);
                    }
                    break;

                case BLOCKED_USERS:
                    if (profileController.IsLocalProfile)
                    {
                        friendListTemplatesData = await friendServiceClient.GetListBlockedShortRequests(limit, offset);
                    }
                    break;

                default:
                    break;
            }
            
            // Yields null when the service result is null; SetupFriendCategoriesData skips such
            // categories, and the FriendCategoryViewModel constructor logs a warning for them.
            return friendListTemplatesData?.Items;
        }

        protected override void ShowContainerCategories()
        {
            // The base toggles the main profile panel; then exactly one of the overview and list
            // controllers is left active.
            base.ShowContainerCategories();
            _uiFriendCategoriesController.gameObject.SetActive(true);
            _uiFriendCategoriesListController.gameObject.SetActive(false);
        }

        protected override void ShowContainerCategoriesList()
        {
            base.ShowContainerCategoriesList();
            _uiFriendCategoriesController.gameObject.SetActive(false);
            _uiFriendCategoriesListController.gameObject.SetActive(true);
        }

        public void ShowNewProfileFriendPanel(HistoryEntry historyEntry)
        {
            // The profile is switched before the reload, which reads IsLocalProfile and
            // CurrentUserView while fetching; the reload is not awaited, so ResetViewProfile can
            // run while fetches are still pending.
            profileController.OnNextProfile(historyEntry);
            SetViewUIFriendCategoriesController();
            profileController.ResetViewProfile();
        }

        private void SetupDataCategories(List<FriendCategoryViewModel> friendCategories)
        {
            _uiFriendCategoriesController.SetData(friendCategories);
            
            // Closes the popup opened in SetViewUIFriendCategoriesController.
            ShowLoadingCentreWindowPopup(false);
        }
        
        public void SetDataCategoriesList(FriendCategoryViewModel friendCategory)
        {
            // The list container is activated before its data is set.
            ShowContainerCategoriesList();
            _uiFriendCategoriesListController.SetData(friendCategory);
        }
    }
}
