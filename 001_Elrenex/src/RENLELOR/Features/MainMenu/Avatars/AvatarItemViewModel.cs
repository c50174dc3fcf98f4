/*
 * Holds the bindable state of one avatar tile for UnityWeld. Init copies the name, thumbnail, like
 * and use counts and the selection from an AvatarGridData and subscribes to its selectedChanged,
 * and each property setter raises PropertyChanged so bound UI refreshes. Pointer bindings swap
 * between the selected, normal and hover sprites and play UI sounds, while the use, like and
 * invite bindings only raise events that AvatarItemRowCellView handles. The grid data object is
 * also exposed as AvatarVersionsResponse, so values the row cell writes into it are shared with
 * the grid data.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Elrenex._App.Features.CLIENT.Render;
using Elrenex.Core.Ioc;
using Elrenex.Service.Avatar.Types;
using Elrenex.Shared.DataStorage;
using TORREBEX.UI.Features.MainMenu.Datas;
using UnityEngine;
using UnityWeld.Binding;
using VContainer;

#endregion

namespace RENLELOR.Features.MainMenu.Avatars
{
    [Injectable(Scope.CLIENT_ROOT)]
    [Binding]
    public class AvatarItemViewModel : MonoBehaviour, INotifyPropertyChanged
    {
        private string _name;
        private string _thumbnailUrl;
        private bool _isSelected;
        private Sprite _selectionSprite;
        /// <summary>
        /// Returns the same object as _gridData, so writes through it change the grid data itself.
        /// </summary>
        public AvatarVersionsResponse AvatarVersionsResponse => _gridData;

        private AvatarGridData _gridData;
        
        [Inject]
        private RenderSoundController _renderSoundController;
        
        [Inject]
        private ClientDataStorage _clientDataStorage;

        private Sprite _spriteItemSelected;
        private Sprite _spriteItemNormal;
        private Sprite _spriteItemHover;
        /// <summary>
        /// Backing field of SelectionSprite, the sprite currently shown; the three fields above are
        /// the choices set in Init.
        /// </summary>
        private Sprite _spriteSelected;

        /// <summary>
        /// Init assigns this event rather than adding to it, so it holds the latest callback;
        /// OnSelected raises it with the new selection value.
        /// </summary>
        public event Action<bool> Selected;
        /// <summary>
        /// These events are raised by the click bindings below; AvatarItemRowCellView subscribes
        /// while enabled and ignores the argument.
        /// </summary>
        public event Action<bool> OnClickUseItem;
        public event Action<bool> OnClickLike;
        public event Action<bool> OnClickInvite;

        private bool _isStatus = false;
        
        /// <summary>
        /// Status colours serve the IsStatus setter and like colours serve IsLikeStatus. Each
        /// Color32 becomes a Color with its channels divided by 255; for example, 171 gives about
        /// 0.67.
        /// </summary>
        private Color publicStatusColor = new Color32(0, 171, 85, 255);
        private Color privateStatusColor = new Color32(77, 81, 91, 255);

        private Color LikeColor =new Color32(255, 0, 0, 255);
        private Color UnLikeColor =new Color32(255, 255, 255, 255);
            
        /// <summary>
        /// The setter only picks StatusColor from the flag, raising StatusColor's notification
        /// before IsStatus's own.
        /// </summary>
        [Binding]
        public bool IsStatus
        {
            get => _isStatus; 
            set
            {
                if (value)
                {
                    StatusColor = publicStatusColor;
                }
                else
                {
                    StatusColor = privateStatusColor;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Stored as Color32, so a Color assigned to StatusColor is rounded to byte channels in the
        /// 0–255 range and read back as the rounded value.
        /// </summary>
        private Color32 _statusColor;
        
        [Binding]
        public Color StatusColor
        {
            get => _statusColor;
            set
            {
                _statusColor = value; 
                OnPropertyChanged(); 
            }
        }
        
        private bool _isLikeStatus;
        
        /// <summary>
        /// Drives both the like colour and the button label: liked gives LikeColor with
        /// "UnFavorite", and not liked gives UnLikeColor with "Favorite".
        /// </summary>
        [Binding]
        public bool IsLikeStatus
        {
            get => _isLikeStatus;
            set
            {
                _isLikeStatus = value;
                if (value)
                {
                    LikeStatusColor = LikeColor;
                    TitleFavorite = "UnFavorite";
                }
                else
                {
                    LikeStatusColor = UnLikeColor;
                    TitleFavorite = "Favorite";

                }

                OnPropertyChanged();
            }
        }

        private Color32 _likeStatusColor;
        
        [Binding]
        public Color LikeStatusColor
        {
            get => _likeStatusColor;
            set
            {
                _likeStatusColor = value; 
                OnPropertyChanged(); 
            }
        }
        
        /// <summary>
        /// Counts are kept as display strings; Init and the row cell convert the numbers with
        /// ToString.
        /// </summary>
        private string _favoriteCount = "0";
        
        [Binding]
        public string FavoriteCount
        {
            get => _favoriteCount;
            set { _favoriteCount = value; OnPropertyChanged();
            }
        }

        private string _userSelectedCount = "0";
        [Binding]
        public string UserSelectedCount
        {
            get => _userSelectedCount;
            set { _userSelectedCount = value; OnPropertyChanged();
            }
        }
        
        private string _titleFavorite = "Favorite";
        [Binding]
        public string TitleFavorite
        {
            get => _titleFavorite;
            set { _titleFavorite = value; OnPropertyChanged();
            }
        }
        
        [Binding]
        public string Name
        {
            get => _name;
            set { 
                _name = value; OnPropertyChanged(); 
            }
        }

        [Binding]
        public string ThumbnailUrl
        {
            get => _thumbnailUrl;
            set { _thumbnailUrl = value;
                OnPropertyChanged(); }
        }

        /// <summary>
        /// Every set picks the selected or normal sprite, which also replaces a hover sprite left
        /// on the tile.
        /// </summary>
        [Binding]
        public bool IsSelected
        {
            get => _isSelected; set
            {
                _isSelected = value;
                SelectionSprite = _isSelected ? _spriteItemSelected : _spriteItemNormal;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Notifies only when the sprite actually changes, so repeated hover or exit events raise
        /// nothing.
        /// </summary>
        [Binding]
        public Sprite SelectionSprite
        {
            get => _spriteSelected;
            set
            {
                if (Equals(_spriteSelected, value)) return;
                _spriteSelected = value; OnPropertyChanged();
            }
        }
        
        private bool _isCurrent = false;
        /// <summary>
        /// True when this tile's avatar id equals the id of ClientDataStorage.CurrentAvatar; it is
        /// worked out only during Init.
        /// </summary>
        [Binding]
        public bool IsCurrent
        {
            get => _isCurrent; 
            set
            {
                if (Equals(_isCurrent, value)) return;
                _isCurrent = value; OnPropertyChanged();
            } 
        }
        
        /// <summary>
        /// gridData must be non-null with at least one version, since versions[0] is read.
        /// Detaching from the previous grid data first stops an earlier object's selectedChanged
        /// from driving this tile. Sprites are stored before IsSelected is set so the right sprite
        /// is picked, and a null onSelected leaves the earlier Selected callback in place.
        /// </summary>
        public void Init(AvatarGridData gridData, Sprite spriteItemSelected, Sprite spriteItemNormal, Sprite spriteItemHover, Action<bool> onSelected = null)
        {
            if (_gridData != null)
                _gridData.selectedChanged -= SelectedChanged;
            _gridData = gridData;
            
            IsStatus = true;

            _spriteItemSelected = spriteItemSelected;
            _spriteItemNormal = spriteItemNormal;
            _spriteItemHover = spriteItemHover;
            CheckCurrentAvatar();
           
            Name =  gridData.name;
            // A thumbnail URL T becomes T?size=300.
            SetThumbnailUrl(gridData.versions[0].thumbnailUrl + "?size=300");
            IsLikeStatus = gridData.userLiked;
            UserSelectedCount = gridData.selectedCount.ToString();
            FavoriteCount = gridData.likedCount.ToString();
            IsSelected = gridData.Selected;
            _gridData.selectedChanged += SelectedChanged;
            
            if (onSelected != null)
                Selected = onSelected;
        }

        /// <summary>
        /// Skips the assignment, and so the notification, when the URL is unchanged.
        /// </summary>
        private void SetThumbnailUrl(string url)
        {
            if(ThumbnailUrl != url)
                ThumbnailUrl = url;
        }

        /// <summary>
        /// Resets to false first, so a missing response or a missing stored current avatar both
        /// leave the tile not current.
        /// </summary>
        private void CheckCurrentAvatar()
        {
            IsCurrent = false;
            if (AvatarVersionsResponse == null)
                return;

            if (_clientDataStorage.CurrentAvatar == null)
                return;

            if (AvatarVersionsResponse.id.Equals(_clientDataStorage.CurrentAvatar.id))
                IsCurrent = true;
        }

        /// <summary>
        /// Keeps IsSelected in step when the grid data's selection is changed from outside the
        /// tile.
        /// </summary>
        private void SelectedChanged(bool selectedChangeVal)
        {
            IsSelected = selectedChangeVal;
        }

        [Binding]
        public void OnClickLikeAvatar()
        {
            OnClickLike?.Invoke(this);
        }

        [Binding]
        public void HandlerPointerClickUseItem()
        {
            OnClickUseItem?.Invoke(this); 
        }
        
        [Binding]
        public void HandlerPointerClickInvite()
        {
            OnClickInvite?.Invoke(this);
        }
        
        /// <summary>
        /// Toggles the local flag, for example from false to true, then raises Selected(true); it
        /// does not write the value back to the grid data.
        /// </summary>
        [Binding]
        public void OnSelected()
        {
            IsSelected = !IsSelected;
            _renderSoundController.PlaySoundUI(Elrenex.Core.Settings.Sound.UISoundType.Pressed, Elrenex.Core.Settings.Sound.AudioMixerType.UI); 
            Selected?.Invoke(IsSelected); 
        }

        /// <summary>
        /// Hover and exit leave a selected tile's sprite alone.
        /// </summary>
        [Binding]
        public void OnPointerHover()
        {
            if (IsSelected)
                return;
            _renderSoundController.PlaySoundUI(Elrenex.Core.Settings.Sound.UISoundType.Hover, Elrenex.Core.Settings.Sound.AudioMixerType.UI); 
            SelectionSprite = _spriteItemHover;
        }

        [Binding]
        public void OnPointerExit()
        {
            if (IsSelected)
                return;
            SelectionSprite = _spriteItemNormal;
        }
        /// <summary>
        /// Re-enabling does not resubscribe to selectedChanged; only the next Init does.
        /// </summary>
        private void OnDisable()
        {
            if (_gridData != null)
                _gridData.selectedChanged -= SelectedChanged;
            Selected = null;
        }

        /// <summary>
        /// Also drops the grid data reference, so AvatarVersionsResponse returns null afterwards.
        /// </summary>
        private void OnDestroy()
        {
            if (_gridData != null)
            {
                _gridData.selectedChanged -= SelectedChanged;
                _gridData = null;
            }

            Selected = null;
        }
        

        public event PropertyChangedEventHandler PropertyChanged;
        

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Assigns and notifies only when the default equality comparer sees a different value, and
        /// returns whether the value changed.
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
