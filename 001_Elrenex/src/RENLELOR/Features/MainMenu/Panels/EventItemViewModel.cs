/*
 * A binding-ready view model for event items. It implements INotifyPropertyChanged and gives
 * setters a SetField helper that raises PropertyChanged only when a value really changes.
 */
using System.Collections.Generic;
using RENLELOR.Features.MainMenu;
using UnityWeld.Binding;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using RENLELOR.Features.Popups;
using TORREBEX.UI.Components;
using RENLELOR.Features.MainMenu.Notification;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TORREBEX.UI.Management;
using Elrenex.Shared.Datas;
using Elrenex.Shared.DataStorage;
using Elrenex.Core.Ioc;

namespace RENLELOR.Features.MainMenu.Panels
{
    [Injectable(Scope.CLIENT_ROOT)]
    [Binding]
    public class EventItemViewModel : MonoBehaviour, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling property's name when the property's
        /// setter calls this without an argument.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // Compares with the type's default equality comparer. Setting 5 over 5 returns false
            // and raises nothing. Setting 6 over 5 stores 6, raises PropertyChanged with the
            // property's name and returns true.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
