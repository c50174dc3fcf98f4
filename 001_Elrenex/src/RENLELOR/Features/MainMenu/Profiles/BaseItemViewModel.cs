/*
 * Backs one selectable list entry for UnityWeld binding: it carries a data item and a selected
 * flag, holds the sprite the button shows, and raises PropertyChanged when either of these
 * changes. Pointer hover and exit switch that sprite between the hover and normal sprites only
 * while the item is unselected. A click marks the item selected and then notifies OnClickEntered
 * subscribers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Elrenex.Core.Ioc;
using UnityEngine;
using UnityWeld.Binding;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Binding]
    [Injectable(Scope.CLIENT_ROOT)]
    public abstract class BaseItemViewModel<T> : INotifyPropertyChanged
    {
        
        public T currentDataTemplate;

        public event Action<BaseItemViewModel<T>> OnClickEntered;

        private bool _isSelected;
        [Binding]
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Equal values return early, so bindings are notified only on a real change.
                if (Equals(_isSelected, value)) return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }
        
        private Sprite _spriteSelected;
        [Binding]
        public Sprite SpriteSelected
        {
            get => _spriteSelected;
            set
            {
                if (Equals(_spriteSelected, value)) return;
                _spriteSelected = value;
                OnPropertyChanged();
            }
        }
        
        //for item button
        public Sprite spriteSelected;
        public Sprite spriteHover;
        public Sprite spriteNormal;

        [Binding]
        public virtual void HandleOnClickEntered()
        {
            // The flag is set before the event fires, so handlers already see IsSelected as true;
            // the displayed sprite is left for handlers to change.
            IsSelected = true;
            OnClickEntered?.Invoke(this);
        }
        
        [Binding]
        public virtual void HandlerPointerHover()
        {
            // A selected item keeps its sprite: with IsSelected true, hovering leaves
            // SpriteSelected untouched.
            if (!IsSelected) SpriteSelected = spriteHover;
        }

        [Binding]
        public virtual void HandlerPointerExit()
        {
            if (!IsSelected) SpriteSelected = spriteNormal;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns true only when the value differed and was stored; its own type parameter T hides
        /// the class's T.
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
