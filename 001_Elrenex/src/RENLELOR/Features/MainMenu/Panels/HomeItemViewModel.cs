/*
 * Backs one bindable world tile: UnityWeld binds its properties, and each setter raises
 * PropertyChanged through OnPropertyChanged with the caller's property name. Init attaches the
 * tile to a WorldGridData, copies its display fields and subscribes to its selectedChanged event,
 * so selection changes made elsewhere update the tile. Clicks and pointer events arrive through
 * the bound methods, which switch the selection sprite and report a new selection through the
 * Selected callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using TORREBEX.UI.Features.MainMenu.Datas;
using UnityEngine;
using UnityWeld.Binding;

namespace RENLELOR.Features.MainMenu.Panels
{
    [Binding]
    public class HomeItemViewModel : MonoBehaviour, INotifyPropertyChanged
    {
        private string _name;
        private string _thumbnailUrl;
        
        private bool _isSelected;
        private Sprite _selectionSprite;

        private WorldGridData _gridData;

        private Sprite _spriteItemSelected;
        private Sprite _spriteItemNormal;
        private Sprite _spriteItemHover;
        private Sprite _spriteSelected;
        private bool _isCurrent;

        public event PropertyChangedEventHandler PropertyChanged;
        public event Action<bool> Selected;
        
        [Binding]
        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string ThumbnailUrl
        {
            get => _thumbnailUrl;
            set
            {
                _thumbnailUrl = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                // Every selection change swaps the background sprite, so any hover sprite is
                // replaced whenever IsSelected is set.
                SelectionSprite = _isSelected ? _spriteItemSelected : _spriteItemNormal;
                OnPropertyChanged();
                
            }
        }

        [Binding]
        public Sprite SelectionSprite
        {
            get => _spriteSelected;
            set
            {
                // Unlike Name and ThumbnailUrl, this setter raises no notification when the sprite
                // is unchanged.
                if (Equals(_spriteSelected, value)) return;
                _spriteSelected = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public bool IsCurrent
        {
            get => _isCurrent;
            set
            {
                if (Equals(_isCurrent, value)) return;
                _isCurrent = value;
                OnPropertyChanged();
            }
        }
        
        public void Init(WorldGridData gridData, Sprite spriteItemSelected, Sprite spriteItemNormal, Sprite spriteItemHover,  Action<bool> onSelected = null)
        {
            
            // Unsubscribing from the previously bound world first means a recycled tile follows
            // only the world it currently shows.
            if (_gridData != null)
            {
                _gridData.selectedChanged -= SelectedChanged;
            }

            _gridData = gridData;
            
            _spriteItemSelected = spriteItemSelected;
            _spriteItemNormal = spriteItemNormal;
            _spriteItemHover = spriteItemHover;
            
            Name = gridData.Metadata.Name;
            ThumbnailUrl = gridData.Thumbnail;
            IsSelected = gridData.Selected;
            
            
            _gridData.selectedChanged += SelectedChanged;
            
            // A null onSelected keeps whatever callback is already stored.
            if (onSelected != null)
                Selected = onSelected;
        }
        
        private void SelectedChanged(bool selectedChangeVal)
        {
            IsSelected = selectedChangeVal;
        }
        
        
        [Binding]
        public void OnSelected()
        { 
            // Clicking a selected tile only clears the local flag; the world data and the Selected
            // callback are left alone. Clicking an unselected tile sets the flag and reports true.
            if (IsSelected)
            {
                IsSelected = false;
                return;
            }
            
            IsSelected = true;
            Selected?.Invoke(IsSelected);
        }
        
        [Binding]
        public void OnPointerHover()
        {
            // Hover and exit change the sprite only while unselected, so the selected sprite stays
            // through pointer movement.
            if (!IsSelected)
            {
                SelectionSprite = _spriteItemHover;
            }
        }
        
        [Binding]
        public void OnPointerExit()
        {
            if (!IsSelected)
            {
                SelectionSprite = _spriteItemNormal;
            }
            
        }

        /// <summary>
        /// Disabling unsubscribes but keeps _gridData, so a re-enabled tile ignores outside
        /// selection changes until Init runs again; Selected is cleared as well.
        /// </summary>
        private void OnDisable()
        {
            if (_gridData != null)
            {
                _gridData.selectedChanged -= SelectedChanged;
            }

            Selected = null;
        }
        
        private void OnDestroy()
        {
            if (_gridData != null)
            {
                _gridData.selectedChanged -= SelectedChanged;
                _gridData = null;
            }

            Selected = null;
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns false and raises nothing when the value equals the field under the default
        /// comparer.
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
