/*
 * Shows a friend list for one category picked from a dropdown and turns each user into a
 * selectable item view model. Either SetData (called from outside) or the dropdown's change
 * callback fetches users from FriendServiceClient, clears the bound list and fills it with new
 * items. Requests and blocked lists are fetched only when the profile on view is the local one.
 * Each item's events are routed back here: action events show a short alert popup, and selection
 * events keep a single selected item and open its profile through the FriendTabController.
 * TypeName carries the current category to UnityWeld bindings and to the profile history entry.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using TORREBEX.UI.Management;
using UnityWeld.Binding;
using Elrenex.Service.Profile;
using Elrenex._App.Shared.Datas.ProfileAPI;
using TORREBEX.UI;
using RENLELOR.Example;
using TORREBEX.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using VContainer;

namespace RENLELOR.Features.MainMenu.Profiles
{
    /// <summary>
    /// Bound through UnityWeld and raises PropertyChanged so bound views refresh when TypeName
    /// changes; the friend list is an ObservableList, which bindings can observe as items are added
    /// or cleared.
    /// </summary>
    [Injectable(Scope.CLIENT_ROOT)]
    [Binding]
    public class UIFriendCategoriesListController : MonoBehaviour, INotifyPropertyChanged
    {
        // Reference
        [Header("Component Reference")]
        [SerializeField] private FriendTabController friendTabController;
        
        // UI element
        [Header("UI Element")]
        [SerializeField] private TMP_Dropdown _dropdownCategoriesFriend;
        /// <summary>
        /// Parent transform for every alert popup shown by the item action listeners below.
        /// </summary>
        [SerializeField] private GameObject popupParent;
        [SerializeField] private Sprite tickSprite;
        [SerializeField] private Sprite warningSprite;
        
        // Constant
        private const string ACTIVE = "Active";
        /// <summary>
        /// These four labels are both the dropdown option texts and the switch cases used to pick a
        /// fetch, so a label that is renamed here changes both what the user sees and which
        /// category matches; a TypeName that matches none of them fetches nothing and leaves the
        /// list empty.
        /// </summary>
        private const string INACTIVE = "Inactive";
        private const string REQUESTS_RECEIVED = "Requests received";
        private const string BLOCKED_USERS = "Blocked Users";
        
        // Variable
        private UIFriendItemViewModel _currentSelectedFriendItem = null;		
        [Inject] private PopupManager _popupManager;
        [Inject] private FriendServiceClient _friendServiceClient;
        private string _typeName ;
        /// <summary>
        /// Name of the category currently shown; SetData and UpdateFriendList set it, and
        /// ShowFriendProfile copies it into the history entry.
        /// </summary>
        [Binding] public string TypeName
        {
            get => _typeName;
            set
            {
                // Assigning the same value again does not raise PropertyChanged, so rebinding to
                // the current category causes no binding update.
                if (Equals(_typeName, value))
                    return;
                _typeName = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Options are rebuilt before the listener is attached, so filling the dropdown here never
        /// triggers a fetch.
        /// </summary>
        private void OnEnable()
        {
            InitializeDropdown();
            _dropdownCategoriesFriend.onValueChanged.AddListener(OnDropdownValueChanged);
        }

        /// <summary>
        /// Removing the listener on disable pairs with the add in OnEnable, so the handler is
        /// attached only once per enable cycle.
        /// </summary>
        private void OnDisable()
        {
            _dropdownCategoriesFriend.onValueChanged.RemoveListener(OnDropdownValueChanged);
        }

        private void InitializeDropdown()
        {
            // Options are cleared first because OnEnable runs on every enable, and adding without
            // clearing would repeat the four labels each time.
            _dropdownCategoriesFriend.ClearOptions();
            List<string> options = new List<string> { ACTIVE, INACTIVE, REQUESTS_RECEIVED, BLOCKED_USERS };	
            _dropdownCategoriesFriend.AddOptions(options);
        }
        
        private void OnDropdownValueChanged(int index)
        {
            // The option at that index gives the category label, so index 0 maps to Active and
            // index 3 to Blocked Users, following the list order in InitializeDropdown.
            string forwardType = _dropdownCategoriesFriend.options[index].text;
            UpdateFriendList(forwardType);
        }

        /// <summary>
        /// Entry point from outside: it syncs the dropdown to the given category, then fetches and
        /// rebuilds the list the same way UpdateFriendList does.
        /// </summary>
        public async void SetData(FriendCategoryViewModel friendCategory)
        {
            TypeName = friendCategory.TypeName;
            // FindIndex returns -1 when no option carries this label; the check below then leaves
            // the dropdown as it is.
            int index = _dropdownCategoriesFriend.options.FindIndex(option => option.text == friendCategory.TypeName);
            // TMP_Dropdown raises onValueChanged when its value is assigned, so while the listener
            // is attached this also runs UpdateFriendList for the same label. The inequality check
            // skips the assignment when the dropdown already shows it.
            if (index >= 0 && index != _dropdownCategoriesFriend.value)
            {
                _dropdownCategoriesFriend.value = index;
            }
            
            // If no case below fetches (unknown label, or a requests or blocked category on
            // another user's profile), users stays this new instance.
            UserShortListData users = new UserShortListData();
            string categoryType = friendCategory.TypeName;
            switch (categoryType)
            {
                case ACTIVE:
                    // On the local profile the caller's own friends are fetched by status;
                    // otherwise the viewed user's id is passed, and the null-conditional chain
                    // passes null if no user view is set.
                    if (friendTabController.ProfileController.IsLocalProfile)
                        users = await _friendServiceClient.GetListFriendsShortAsync("online");
                    else
                        users = await _friendServiceClient.GetListFriendsShortByIDAsync(friendTabController.ProfileController?.CurrentUserView?.UserId, "online");
                    break;
                case INACTIVE:
                    if (friendTabController.ProfileController.IsLocalProfile)
                        users = await _friendServiceClient.GetListFriendsShortAsync("offline");
                    else
                        users = await _friendServiceClient.GetListFriendsShortByIDAsync(friendTabController.ProfileController?.CurrentUserView?.UserId, "offline");
                    break;
                // The when guard means that on another user's profile this case does not match,
                // and no request list is fetched for that user.
                case REQUESTS_RECEIVED when friendTabController.ProfileController.IsLocalProfile:
                    users = await _friendServiceClient.GetListFriendShortRequests(6);
                    break;
                case BLOCKED_USERS:
                    if (friendTabController.ProfileController.IsLocalProfile)
                        users = await _friendServiceClient.GetListBlockedShortRequests(6);
                    break;
            }
            // The list is cleared before the null check, so a null result from the service leaves
            // an empty list and not the previous category's items.
            FriendCategoryListItems.Clear();
            if(users == null) return;
            foreach (var user in users.Items)
            {
                UIFriendItemViewModel friendItemViewModel = new UIFriendItemViewModel(user);
                // Selected, normal and hover sprites all start in the unselected look;
                // OnListenerFriendItemSelected switches SpriteSelected later.
                friendItemViewModel.SpriteSelected = friendTabController.GetSpriteItemSelected(false);
                friendItemViewModel.spriteNormal = friendTabController.GetSpriteItemSelected(false);
                friendItemViewModel.spriteHover = friendTabController.GetSpriteItemHover();

                friendItemViewModel.OnClickEntered += OnListenerFriendItemSelected;
                friendItemViewModel.OnClickBlock += OnListenerFriendItemBlock;
                // Block and unblock share one listener, which is why its alert text covers both
                // cases.
                friendItemViewModel.OnClickUnBlock += OnListenerFriendItemBlock;
                friendItemViewModel.OnClickAccept += OnListenerFriendItemAccept;
                friendItemViewModel.OnClickReject += OnListenerFriendItemReject;
                friendItemViewModel.OnClickUnFriend += OnListenerFriendItemUnfriend;
                FriendCategoryListItems.Add(friendItemViewModel);
            }
        }

        /// <summary>
        /// Dropdown path: it repeats SetData's fetch and rebuild for the chosen label, but does not
        /// touch the dropdown value, because the dropdown already shows it.
        /// </summary>
        private async void UpdateFriendList(string categoryName)
        {
            TypeName = categoryName;
            
            UserShortListData users = new UserShortListData();

            switch (categoryName)
            {
                case ACTIVE:
                    if (friendTabController.ProfileController.IsLocalProfile)
                        users = await _friendServiceClient.GetListFriendsShortAsync("online");
                    else
                        users = await _friendServiceClient.GetListFriendsShortByIDAsync(friendTabController.ProfileController?.CurrentUserView?.UserId, "online");
                    break;
                case INACTIVE:
                    if (friendTabController.ProfileController.IsLocalProfile)
                        users = await _friendServiceClient.GetListFriendsShortAsync("offline");
                    else
                        users = await _friendServiceClient.GetListFriendsShortByIDAsync(friendTabController.ProfileController?.CurrentUserView?.UserId, "offline");
                    break;
                case REQUESTS_RECEIVED when friendTabController.ProfileController.IsLocalProfile:
                    users = await _friendServiceClient.GetListFriendShortRequests(6);
                    break;
                case BLOCKED_USERS :
                    if(friendTabController.ProfileController.IsLocalProfile)
                        users = await _friendServiceClient.GetListBlockedShortRequests(6);
                    break;
            }
            FriendCategoryListItems.Clear();
            if(users == null) return;
            foreach (var user in users.Items)
            {
                UIFriendItemViewModel friendItemViewModel = new UIFriendItemViewModel(user);
                friendItemViewModel.SpriteSelected = friendTabController.GetSpriteItemSelected(false);
                friendItemViewModel.spriteNormal = friendTabController.GetSpriteItemSelected(false);
                friendItemViewModel.spriteHover = friendTabController.GetSpriteItemHover();

                friendItemViewModel.OnClickEntered += OnListenerFriendItemSelected;
                friendItemViewModel.OnClickBlock += OnListenerFriendItemBlock;
                friendItemViewModel.OnClickUnBlock += OnListenerFriendItemBlock;
                friendItemViewModel.OnClickAccept += OnListenerFriendItemAccept;
                friendItemViewModel.OnClickReject += OnListenerFriendItemReject;
                friendItemViewModel.OnClickUnFriend += OnListenerFriendItemUnfriend;
                FriendCategoryListItems.Add(friendItemViewModel);
            }
        }

        /// <summary>
        /// Event listener when unfriend with an user
        /// </summary>
        /// <param name="obj">UIFriendItemViewModel</param>
        private async void OnListenerFriendItemUnfriend(UIFriendItemViewModel obj)
        {
            try
            {
                // Any exception from showing the popup is caught and dropped, so a popup failure
                // never escapes this async void handler.
                await _popupManager.ShowWithDuration<AlertPopup>(popupParent.transform, config: new PopupConfig()
                {
                    Message = "You are no longer friends",
                    Duration = 5f,
                    Color = new Color32(39, 117, 255, 255),
                    Icon = warningSprite,
                });
            }
            catch (System.Exception)
            {
            }
        }
        
        /// <summary>
        /// Event listener when select reject friend request
        /// </summary>
        /// <param name="obj">UIFriendItemViewModel</param>
        private async void OnListenerFriendItemReject(UIFriendItemViewModel obj)
        {
            try
            {
                // Same alert pattern as the other listeners; only the message, colour and icon
                // differ, with the warning icon used here.
                await _popupManager.ShowWithDuration<AlertPopup>(popupParent.transform, config: new PopupConfig()
                {
                    Message = "Friend request rejected",
                    Duration = 5f,
                    Color = new Color32(226, 55, 56, 255),
                    Icon = warningSprite,
                });
            }
            catch (System.Exception)
            {
            }
        }
        
        /// <summary>
        /// Event listener when select accept friend request
        /// </summary>
        /// <param name="obj">UIFriendItemViewModel</param>
        private async void OnListenerFriendItemAccept(UIFriendItemViewModel obj)
        {
            try
            {
                // The tick icon is used only for an accepted request; the other alerts use the
                // warning icon.
                await _popupManager.ShowWithDuration<AlertPopup>(popupParent.transform, config: new PopupConfig()
                {
                    Message = "Friend request accepted",
                    Duration = 5f,
                    Color = new Color32(00, 171, 85, 255),
                    Icon = tickSprite,
                });
            }
            catch (System.Exception)
            {
            }
        }
        
        /// <summary>
        /// Event listener when a user is blocked or unblocked
        /// </summary>
        /// <param name="friendItemViewModel">UIFriendItemViewModel</param>
        private async void OnListenerFriendItemBlock(BaseItemViewModel<UserShortData> friendItemViewModel)
        {
            try
            {
                // The alert cannot tell block from unblock because both events arrive here with
                // the same argument type.
                await _popupManager.ShowWithDuration<AlertPopup>(popupParent.transform, config: new PopupConfig()
                {
                    Message = "User has been blocked/unblocked",
                    Duration = 5f,
                    Color = new Color32(39, 117, 255, 255),
                    Icon = warningSprite,
                });
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Toggles a single selection. For example, clicking A selects A and opens its profile;
        /// clicking A again clears it without opening anything; clicking B while A is selected
        /// first clears A, then selects B and opens B's profile.
        /// </summary>
        private void OnListenerFriendItemSelected(BaseItemViewModel<UserShortData> friendItemViewModel)
        {
            // Both conditions are needed: the same item that is still flagged as selected is
            // treated as a deselect click.
            if (_currentSelectedFriendItem == friendItemViewModel && friendItemViewModel.IsSelected)
            {
                friendItemViewModel.IsSelected = false;
                friendItemViewModel.SpriteSelected = friendTabController.GetSpriteItemSelected(false);
                _currentSelectedFriendItem = null;
                return;
            }
            
            if (_currentSelectedFriendItem != null)
            {
                _currentSelectedFriendItem.IsSelected = false;
                _currentSelectedFriendItem.SpriteSelected = friendTabController.GetSpriteItemSelected(false);
            }
            
            friendItemViewModel.IsSelected = true;
            friendItemViewModel.SpriteSelected = friendTabController.GetSpriteItemSelected();
            // The cast holds for items built in this class, since they are all created as
            // UIFriendItemViewModel.
            _currentSelectedFriendItem = (UIFriendItemViewModel)friendItemViewModel;
            ShowFriendProfile(_currentSelectedFriendItem);
        }

        /// <summary>
        /// Show friend profile panel
        /// </summary>
        /// <param name="friendItemViewModel"></param>
        private async void ShowFriendProfile(UIFriendItemViewModel friendItemViewModel)
        {
            // The entry records the friend's id, the category-list panel state and the current
            // category, so the tab controller has the context from which the profile was opened.
            var historyEntry = new FriendSelectionHistory.HistoryEntry
            {
                Id = friendItemViewModel.FriendId,
                State = FriendSelectionHistory.PanelState.CategoryList,
                CaterogiesTypeValue = TypeName
            };
            friendTabController.ShowNewProfileFriendPanel(historyEntry);
        }

        /// <summary>
        /// Bound item source for the list view; SetData and UpdateFriendList clear it and refill it
        /// in place, and never replace the instance.
        /// </summary>
        [Binding] public ObservableList<UIFriendItemViewModel> FriendCategoryListItems { get; set; } = new ObservableList<UIFriendItemViewModel>();

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the TypeName setter raises the
        /// event for "TypeName".
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        /// <summary>
        /// General setter helper: it assigns and notifies only when the value differs, and returns
        /// whether a change happened.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
