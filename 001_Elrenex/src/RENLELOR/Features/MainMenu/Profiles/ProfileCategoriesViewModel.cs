/*
 * Bindable view model holding one profile category name for UnityWeld; PropertyChanged fires only
 * when a value actually changes.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using UnityWeld.Binding;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Binding]
    public class ProfileCategoriesViewModel : INotifyPropertyChanged
    {
        private string _typeName;
        [Binding]
        public string TypeName
        {
            get => _typeName;
            set
            {
                // Setting the same string again raises no event; Equals compares strings by value.
                if (Equals(_typeName, value)) return;
                _typeName = value;
                OnPropertyChanged(nameof(TypeName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Generic setter for other properties: it returns false and raises nothing when the
        /// default comparer finds the values equal, and otherwise stores the value, notifies and
        /// returns true. CallerMemberName supplies the property name when called from a setter.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
