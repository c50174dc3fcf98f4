/*
 * Generic bindable category holding observable item view models of type TU, each wrapping data of
 * type T. Subclasses fill CategoryListItems and hook each item's OnClickEntered to
 * OnListenerItemClickEntered, which forwards the item to ItemSelected. The bound show-list command
 * forwards the category itself to ItemEntered. Template keeps the raw data, and the three sprite
 * fields are shared settings that subclasses copy into items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityWeld.Binding;
using UnityEngine;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Binding]
    public class BaseCategoryViewModel<TU, T> : INotifyPropertyChanged
    where TU : BaseItemViewModel<T>
    {
        public Action<BaseCategoryViewModel<TU, T>> ItemEntered;
        public Action<TU> ItemSelected;

        public List<T> Template;


        [Binding]
        public ObservableList<TU> CategoryListItems { get; set; } = new ObservableList<TU>();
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

        private string _typeName;
        public Sprite _spriteItemSelected;
        public Sprite _spriteItemNormal;
        public Sprite _spriteItemHover;

        /// <summary>
        /// Must run before the list is cleared or replaced, because it walks the current items to
        /// detach the handler.
        /// </summary>
        protected void CleanupListenerItemClickEntered()
        {
            foreach (var itemViewModel in CategoryListItems)
            {
                itemViewModel.OnClickEntered -= OnListenerItemClickEntered;
            }
        }

        /// <summary>
        /// The cast back to TU relies on the sender being an item of this category. A sender of
        /// another item type would throw InvalidCastException.
        /// </summary>
        protected void OnListenerItemClickEntered(BaseItemViewModel<T> uiItemViewModel)
        {
            ItemSelected?.Invoke((TU)uiItemViewModel);
        }

        [Binding]
        public void OnClickShowListTemplate()
        {
            Debug.Log("OnClickShowListTemplate");
            ItemEntered?.Invoke(this);
        }

        // Property Changed event
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

    }
}
