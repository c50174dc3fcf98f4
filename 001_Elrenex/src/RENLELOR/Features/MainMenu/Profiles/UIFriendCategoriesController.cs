/*
 * Shows the friend category overview, rebuilding each incoming category with the tab's item
 * sprites and popup settings and subscribing to its category and item events. One friend item
 * stays selected across all categories. Selecting another item clears the previous one, selecting
 * the current one again clears it, and a new selection opens that friend's profile through
 * FriendTabController.
 */
using System.Collections.Generic;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Core.Ioc;
using UnityEngine;
using UnityWeld.Binding;
using VContainer;
using TORREBEX.UI.Management;
using static RENLELOR.Features.MainMenu.FriendSelectionHistory;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Binding]
    [Injectable(Scope.CLIENT_ROOT)]
    public class UIFriendCategoriesController : MonoBehaviour
    {
        [Inject] private PopupManager _popupManager;
        [Binding]
        public ObservableList<FriendCategoryViewModel> FriendCategoryItems { get; set; } = new ObservableList<FriendCategoryViewModel>();
        /// <summary>
        /// The single selection shared by all categories; null when nothing is selected.
        /// </summary>
        private UIFriendItemViewModel _currentSelectedFriendItem;
        [SerializeField] private FriendTabController friendTabController;
        
        [SerializeField] private GameObject popupParent;
        [SerializeField] private Sprite tickSprite;
        [SerializeField] private Sprite warningSprite;
        
        public void SetData(List<FriendCategoryViewModel> friendCategory)
        {
            FriendCategoryItems.Clear();
            foreach (var category in friendCategory)
            {
                // New view models are built from the incoming TypeName and Template rather than
                // reusing the passed ones, so their items get the tab's selected, normal and hover
                // sprites.
                var newCategory = new FriendCategoryViewModel(category.TypeName, category.Template,friendTabController.GetSpriteItemSelected(), friendTabController.GetSpriteItemSelected(false),friendTabController.GetSpriteItemHover());

                newCategory.ItemEntered += OnListenerFriendCategoryItemEntered;
                // Set after construction; the category reads these only when a friend action
                // fires.
                newCategory.PopupManager = _popupManager;
                
                newCategory.PopupParent = popupParent;
                newCategory.TickSprite = tickSprite;
                newCategory.WarningSprite = warningSprite;
                newCategory.ItemSelected += OnListenerFriendItemSelected;
                FriendCategoryItems.Add(newCategory);
            }
        }

        private void OnListenerFriendItemSelected(BaseItemViewModel<UserShortData> friendItemViewModel)
        {
            // Clicking the selected item again deselects it, restores the normal sprite and
            // returns without opening a profile.
            if (_currentSelectedFriendItem == friendItemViewModel && friendItemViewModel.IsSelected)
            {
                friendItemViewModel.IsSelected = false;
                friendItemViewModel.SpriteSelected = friendTabController.GetSpriteItemSelected(false);
                _currentSelectedFriendItem = null;
                return;
            }

            // The previous item is reset first, so at most one item shows the selected sprite.
            if (_currentSelectedFriendItem != null)
            {
                _currentSelectedFriendItem.IsSelected = false;
                _currentSelectedFriendItem.SpriteSelected = friendTabController.GetSpriteItemSelected(false);
            }
            friendItemViewModel.IsSelected = true;
            friendItemViewModel.SpriteSelected = friendTabController.GetSpriteItemSelected();
            _currentSelectedFriendItem = friendItemViewModel as UIFriendItemViewModel;
            ShowFriendProfile(_currentSelectedFriendItem);
        }

        private async void ShowFriendProfile(UIFriendItemViewModel friendItemViewModel)
        {
            // The entry carries the friend's ID and the Categories state and is handed to
            // ShowNewProfileFriendPanel.
            var historyEntry = new HistoryEntry
            {
                Id = friendItemViewModel.FriendId,
                State = PanelState.Categories
            };

            friendTabController.ShowNewProfileFriendPanel(historyEntry);
        }
        
        private void OnListenerFriendCategoryItemEntered(BaseCategoryViewModel<UIFriendItemViewModel,UserShortData> friendCategory)
        {
            // The cast holds because SetData subscribes only FriendCategoryViewModel instances to
            // ItemEntered.
            friendTabController.SetDataCategoriesList((FriendCategoryViewModel)friendCategory);
        }
    }
}
