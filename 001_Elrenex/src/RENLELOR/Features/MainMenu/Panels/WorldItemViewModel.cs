/*
 * Backs one bindable item cell for a world in a main-menu list, exposing its display values and
 * selection visuals through property-change notifications. Init copies name, thumbnail, like state
 * and counts from the supplied data, marks whether it matches the client's current world, and with
 * grid data also follows that data's selection changes. Pointer handlers swap among the three
 * sprites given to Init and play UI sounds, while click handlers raise events for the owning list.
 * OnDisable and OnDestroy detach from the grid data and drop the Selected handler, so a re-enabled
 * cell needs Init again.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Elrenex._App.Features.CLIENT.Render;
using Elrenex.Core.Localization;
using Elrenex.Core.Settings.Sound;
using TORREBEX.UI.Features.MainMenu.Datas;
using Elrenex.Core.Ioc;
using Elrenex.Shared.Datas;
using Elrenex.Shared.DataStorage;
using TMPro;
using VContainer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityWeld.Binding;

namespace RENLELOR.Features.MainMenu.Panels
{
    [Injectable(Elrenex.Core.Ioc.Scope.CLIENT_ROOT)]
    [Binding]
    public class WorldItemViewModel : MonoBehaviour, System.ComponentModel.INotifyPropertyChanged
    {
        private string _name;
        private string _thumbnailUrl;
        private bool _isSelected;
        private Sprite _selectionSprite;
        /// <summary>
        /// Kept only to unsubscribe from selectedChanged later; the WorldData overload of Init
        /// leaves it untouched.
        /// </summary>
        private TORREBEX.UI.Features.MainMenu.Datas.WorldGridData _gridData;
        public WorldData WorldData;
        [Inject]
        private RenderSoundController _renderSoundController;
        [Inject]
        private ClientDataStorage _clientDataStorage;

        private bool _isLikeStatus;
        private Color LikeColor = new Color(255, 0, 0, 1);
        private Color UnLikeColor = new Color(255, 255, 255, 1);
        
        private Color32 _likeStatusColor;
        private Sprite _spriteItemSelected;
        private Sprite _spriteItemNormal;
        private Sprite _spriteItemHover;
        private Sprite _spriteSelected;
        private bool _isCurrent;
        /// <summary>
        /// These defaults are what bindings show until Init runs.
        /// </summary>
        private string _favoriteCount = "0";
        private string _userSelectedCount = "0";
        private string _titleFavorite = "Favorite";
        
        [Binding]
        public bool IsLikeStatus
        {
            get { return _isLikeStatus; }
            set
            {
                // No equality guard here: every assignment, even of the same value, recomputes the
                // color and title and raises three notifications.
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
        
        [Binding]
        public Color LikeStatusColor
        {
            get { return _likeStatusColor; }
            set
            {
                _likeStatusColor = value;
                OnPropertyChanged();
            }
        }     
        
        [Binding]
        public string FavoriteCount
        {
            get { return _favoriteCount; }
            set
            {
                _favoriteCount = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public string UserSelectedCount
        {
            get { return _userSelectedCount; }
            set
            {
                _userSelectedCount = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public string TitleFavorite
        {
            get { return _titleFavorite; }
            set
            {
                _titleFavorite = value;
                OnPropertyChanged();
            }
        }     
        
        [Binding]
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string ThumbnailUrl
        {
            get { return _thumbnailUrl; }
            set
            {
                _thumbnailUrl = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // Selection always resets the sprite to selected or normal, which discards any
                // hover sprite set by OnPointerHover.
                SelectionSprite = _isSelected ? _spriteItemSelected : _spriteItemNormal;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public Sprite SelectionSprite
        {
            get { return _spriteSelected; }
            set
            {
                // The guard keeps hover and exit events from re-notifying when the sprite is
                // already the requested one.
                if (Equals(_spriteSelected, value)) return;
                _spriteSelected = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public bool IsCurrent
        {
            get { return _isCurrent; }
            set
            {
                if (Equals(_isCurrent, value)) return;
                _isCurrent = value;
                OnPropertyChanged();
            }
        }
        
        public event Action<bool> Selected;
        public event Action<bool> OnClickUseItem;
        public event Action<bool> OnClickLike;
        public event Action<bool> OnClickInvite;

        private void SetThumbnailUrl(string url)
        {
            // Skips the setter when the URL is unchanged, so a reused cell raises no ThumbnailUrl
            // notification for the same image.
            if (ThumbnailUrl != url)
                ThumbnailUrl = url;
        }

        public void Init(TORREBEX.UI.Features.MainMenu.Datas.WorldGridData gridData, Sprite spriteItemSelected, Sprite spriteItemNormal, Sprite spriteItemHover, Action<bool> onSelected = null)
        {
            // A pooled cell may be re-initialised with other data; detaching first stops the old
            // item's selection changes from driving this cell.
            if (_gridData != null)
            {
                _gridData.selectedChanged -= SelectedChanged;
            }

            WorldData = gridData;
            _gridData = gridData;
            _spriteItemSelected = spriteItemSelected;
            _spriteItemNormal = spriteItemNormal;
            _spriteItemHover = spriteItemHover;

            Name = gridData.Metadata.Name;
            SetThumbnailUrl(gridData.Thumbnail);
            IsLikeStatus = gridData.IsLikes;
            FavoriteCount = gridData.Likes.ToString();
            UserSelectedCount = FormatNumber(gridData.Joins);
            // Set before subscribing, so the initial value comes from the data rather than from an
            // event.
            IsSelected = gridData.Selected;
            
            CheckCurrentWorld();
            
            // Subscribed after every field is filled, so a callback never sees a half-initialised
            // cell.
            _gridData.selectedChanged += SelectedChanged;

            if (onSelected != null)
            {
                // Assignment replaces any handlers already on Selected instead of adding to them;
                // passing null leaves the previous ones in place.
                Selected = onSelected;
            }
        }

        /// <summary>
        /// Unlike the grid overload, this neither subscribes to selection changes nor touches
        /// IsSelected or _gridData, so the cell keeps its previous selection state.
        /// </summary>
        public void Init(WorldData gridData, Sprite spriteItemSelected, Sprite spriteItemNormal, Sprite spriteItemHover)
        {
            WorldData = gridData;
            _spriteItemSelected = spriteItemSelected;
            _spriteItemNormal = spriteItemNormal;
            _spriteItemHover = spriteItemHover;

            Name = gridData.Metadata.Name;
            SetThumbnailUrl(gridData.Thumbnail);
            IsLikeStatus = gridData.IsLikes;
            FavoriteCount = gridData.Likes.ToString();
            UserSelectedCount = FormatNumber(gridData.Joins);
            
            CheckCurrentWorld();
        }

        /// <summary>
        /// Numbers below 1000, including negatives, print unchanged; larger ones are scaled and
        /// formatted with "0.#" in the current culture, e.g. 1500 gives "1.5K", 1000 gives "1K"
        /// because the format drops a zero decimal, and 2340000 gives "2.3M".
        /// </summary>
        private string FormatNumber(long number)
        {
            if (number < 1000)
            {
                return number.ToString();
            }
            else if (number < 1000000)
            {
                var result = number / 1000d;
                return result.ToString("0.#") + "K";
            }
            else if (number < 1000000000)
            {
                var result = number / 1000000d;
                return result.ToString("0.#") + "M";
            }
            else
            {
                var result = number / 1000000000d;
                return result.ToString("0.#") + "B";
            }
        }
        
        [Binding]
        public void OnClickLikeWorld()
        {
            OnClickLike?.Invoke(this);
        }

        private void CheckCurrentWorld()
        {
            // Reset first so a reused cell that was current does not stay marked when its new
            // world differs or no current world exists.
            IsCurrent = false;
            
            if (WorldData == null)
                return;

            if (_clientDataStorage.GetCurrentWorld() == null)
                return;
            
            // Compares only world ids, so another instance carrying the same id still counts as
            // current.
            if (WorldData.WorldId.Equals(_clientDataStorage.GetCurrentWorld().WorldId))
            {
                IsCurrent = true;
            }
        }

        /// <summary>
        /// Mirrors the data's selection without raising Selected or playing a sound, so changes
        /// pushed from the data do not echo back to the list.
        /// </summary>
        private void SelectedChanged(bool selectedChangeVal)
        {
            IsSelected = selectedChangeVal;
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

        [Binding]
        public void OnSelected()
        {
            // The toggle runs before the sound and event, so Selected receives the new state;
            // clicking a selected cell deselects it and sends false.
            IsSelected = !IsSelected;
            _renderSoundController.PlaySoundUI(UISoundType.Select);
            Selected?.Invoke(IsSelected);
        }

        [Binding]
        public void OnPointerHover()
        {
            // Selected cells ignore hover so their selected sprite and silence are kept.
            if (!IsSelected)
            {
                _renderSoundController.PlaySoundUI(UISoundType.Hover);
                SelectionSprite = _spriteItemHover;
            }
        }

        [Binding]
        public void OnPointerExit()
        {
            // Restores the normal sprite only when unselected, undoing OnPointerHover.
            if (!IsSelected)
            {
                SelectionSprite = _spriteItemNormal;
            }
        }

        private void OnDisable()
        {
            // Keeps _gridData so a later Init still finds it and detaches safely.
            if (_gridData != null)
            {
                _gridData.selectedChanged -= SelectedChanged;
            }

            // Cleared here as well as in OnDestroy, so after re-enabling, Selected stays empty
            // until Init passes a new handler.
            Selected = null;
        }

        private void OnDestroy()
        {
            if (_gridData != null)
            {
                _gridData.selectedChanged -= SelectedChanged;
                // Dropping the reference after detaching prevents a second unsubscribe against
                // stale data.
                _gridData = null;
            }
            
            Selected = null;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // CallerMemberName fills in the calling property's name, so each setter notifies under
            // its own name without passing a string.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Equal values leave the field as is, raise nothing and return false, letting a caller
            // know whether anything changed.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
