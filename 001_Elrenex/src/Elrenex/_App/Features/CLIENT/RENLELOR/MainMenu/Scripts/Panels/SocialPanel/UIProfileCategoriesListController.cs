/*
 * Holds a profile category dropdown and a bindable list of world item view models, and exposes
 * TypeName to UnityWeld bindings through INotifyPropertyChanged. While enabled it listens to the
 * dropdown. Picking an option passes the option's text to UpdateWorldList, which sets TypeName and
 * clears WorldCategoryListItems. SetData does the same from an outside view model and moves the
 * dropdown to the matching option. OnListenerWorldItemSelected keeps at most one item selected,
 * and a second click on the selected item clears it.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Fusion;
using Elrenex.Core.Ioc;
using Elrenex.Shared.Datas;
using TORREBEX.UI.Features.DataFake;
using RENLELOR.Features.MainMenu.Profiles;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityWeld;
using UnityWeld.Binding;
using Object = System.Object;

namespace Elrenex._App.Features.CLIENT.RENLELOR.MainMenu.Scripts.Panels.SocialPanel
{
    [Binding]
    [Injectable(Elrenex.Core.Ioc.Scope.CLIENT_ROOT)]
    public class UIProfileCategoriesListController : MonoBehaviour, INotifyPropertyChanged
    {
        private string _typeName;
        [Binding]
        public string TypeName
        {
            get => _typeName;
            set
            {
                // When the name is unchanged, no PropertyChanged is raised, so rebinding the same
                // category leaves bound views untouched.
                if (Equals(_typeName, value)) return;
                _typeName = value;
                OnPropertyChanged(nameof(TypeName));
            }
        }


        [SerializeField]
        private TMP_Dropdown _dropdownCategoriesProfile;
        
        [SerializeField]
        private TextMeshProUGUI _textTyping;

        private ElrenexApiFake _elrenexApiFake;
        /// <summary>
        /// Both SetData and UpdateWorldList clear this list, which raises its change notifications
        /// to bound views.
        /// </summary>
        [Binding] public ObservableList<UIWorldItemViewModel> WorldCategoryListItems { get; set; } = new();
        
        private UIWorldItemViewModel _currentSelectedWorldItem; // Track the currently selected world item
        private const string CREATED_WORLDS = "Created Worlds";
        private const string CREATED_AVATARS = "Created Avatars";
        private const string ACTIVE = "Active";

        /// <summary>
        /// The listener is added on enable and removed on disable with the same method group, so
        /// re-enabling does not stack duplicate calls.
        /// </summary>
        private void OnEnable()
        {
            _dropdownCategoriesProfile.onValueChanged.AddListener(OnDropdownValueChanged);
        }

        private void OnDisable()
        {
            _dropdownCategoriesProfile.onValueChanged.RemoveListener(OnDropdownValueChanged);
        }

        private void InitializeDropdown()
        {
            // Replaces the options with the three category names in a fixed order, so indices 0, 1
            // and 2 map to Created Worlds, Created Avatars and Active.
            _dropdownCategoriesProfile.ClearOptions();
            List<string> options = new List<string>
            {
                CREATED_WORLDS,
                CREATED_AVATARS,
                ACTIVE 
            };
            _dropdownCategoriesProfile.AddOptions(options);
        }

        private void OnDropdownValueChanged(int index)
        {
            // Passes the option's label rather than its index, so UpdateWorldList receives a name
            // such as "Active", which is what TypeName and the switch compare against.
            string selectedCategory = _dropdownCategoriesProfile.options[index].text;
            UpdateWorldList(selectedCategory);
        }
        public void SetData(ProfileCategoriesViewModel profileCategories)
        {
            TypeName = profileCategories.TypeName;
            // Set dropdown to the current category
            int dropdownIndex = _dropdownCategoriesProfile.options.FindIndex(option => option.text == profileCategories.TypeName);
            // The assignment is skipped when no option has that text (index -1) or the dropdown
            // already shows it. For example, "Active" with the three options in
            // InitializeDropdown's order gives 2.
            if (dropdownIndex >= 0 && dropdownIndex != _dropdownCategoriesProfile.value)
            {
                // Assigning value fires onValueChanged. While the component is enabled, this also
                // runs OnDropdownValueChanged and UpdateWorldList for the same category.
                _dropdownCategoriesProfile.value = dropdownIndex;
            }

            List<WorldData> filteredWorlds = new List<WorldData>();
            switch (profileCategories.TypeName)
            {
                case CREATED_WORLDS:
                    break;

                case CREATED_AVATARS:
                    break;

                case ACTIVE:
                    break;
            }
            // Update the world items in the scroller            
            WorldCategoryListItems.Clear();
            foreach (var worldData in filteredWorlds)
            {
            }
        }

        private void UpdateWorldList(string categoryName)
        { 
            TypeName = categoryName;
            List<WorldData> filteredWorlds = new List<WorldData>();

            // Update the world items in the scroller
            WorldCategoryListItems.Clear();
            foreach (var worldData in filteredWorlds)
            {
            }
        }

        private void OnListenerWorldItemSelected(UIWorldItemViewModel worldItemViewModel)
        {
            // Clicking the tracked item while it is selected deselects it and clears the tracker.
            // IsSelected must also be true, so a tracked item deselected elsewhere is reselected
            // instead.
            if(_currentSelectedWorldItem == worldItemViewModel && worldItemViewModel.IsSelected)
            {
                worldItemViewModel.IsSelected = false;
                _currentSelectedWorldItem = null;
                return;
            }
            // Any previously selected item is deselected first, so only the clicked item ends up
            // selected.
            if (_currentSelectedWorldItem != null)
            {
                _currentSelectedWorldItem.IsSelected = false;
            }

            worldItemViewModel.IsSelected = true;
            _currentSelectedWorldItem = worldItemViewModel;
        }
        
        
        
        #region Field Notify

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// propertyName defaults to the caller's member name through CallerMemberName; TypeName
        /// passes its name explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // When the value is equal by the type's default comparer, SetField returns false and
            // raises nothing; otherwise it stores the value, notifies, and returns true.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        #endregion
    }
}
