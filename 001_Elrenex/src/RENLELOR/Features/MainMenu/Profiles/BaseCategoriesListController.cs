/*
 * Abstract MonoBehaviour base for list controllers driven by a TMP dropdown and a bindable item
 * list. On every enable it lets the subclass fill the dropdown and then subscribes to value
 * changes. Disable unsubscribes, so the listener is attached once per enabled period. Subclasses
 * supply dropdown setup, selection handling, data assignment and list refresh, and TypeName
 * notifies UnityWeld bindings when it changes.
 */
using System.ComponentModel;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityWeld.Binding;

namespace RENLELOR.Features.MainMenu.Profiles
{
    public abstract class BaseCategoriesListController<T> : MonoBehaviour, INotifyPropertyChanged
    {
        [SerializeField] protected TMP_Dropdown _dropdownCategories;

        [Binding]
        public ObservableList<T> CategoryListItems { get; set; } = new ObservableList<T>();

        [Binding]
        public string TypeName
        {
            get { return _typeName; }
            set
            {
                if (Equals(_typeName, value)) return;
                _typeName = value;
                OnPropertyChanged();
            }
        }

        protected T _currentSelectedItem;
        private string _typeName;

        protected virtual void OnEnable()
        {
            // The dropdown is filled before the listener is added, so value changes made during
            // setup do not reach OnDropdownValueChanged.
            InitializeDropdown();
            _dropdownCategories.onValueChanged.AddListener(OnDropdownValueChanged);
        }

        protected virtual void OnDisable()
        {
            // Matches the AddListener in OnEnable. Without it, every re-enable would add another
            // copy of the handler.
            _dropdownCategories.onValueChanged.RemoveListener(OnDropdownValueChanged);
        }

        protected abstract void InitializeDropdown();
        protected abstract void OnDropdownValueChanged(int index);
        public abstract void SetData(T category);
        protected abstract void UpdateList(string categoryName);

        // Property Changed event
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
