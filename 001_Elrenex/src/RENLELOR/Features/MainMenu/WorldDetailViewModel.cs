/*
 * Holds the bindable state for a world detail view. Init fills it from a WorldData and from the
 * injected client storage, which supplies the current world and the player's home world id. Each
 * property setter raises PropertyChanged so that UnityWeld-bound views refresh. Some setters skip
 * values equal to the stored one, while others always notify. The IsLikeStatus setter also drives
 * LikeStatusColor, and FormatNumber turns the join count into a short string.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Elrenex.Core.Ioc;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Datas;
using UnityEngine;
using UnityWeld.Binding;
using VContainer;

namespace RENLELOR.Features.MainMenu
{
    [Injectable(Scope.CLIENT_ROOT)]
    [Binding]
    public class WorldDetailViewModel : MonoBehaviour, INotifyPropertyChanged
    {
        /// <summary>
        /// Init reads the current world and the player profile from this, so injection must be done
        /// before Init is called.
        /// </summary>
        [Inject] private ClientDataStorage _clientDataStorage;
        
        /// <summary>
        /// Init shows the Selected sprite when the world is the current one, and the Normal sprite
        /// otherwise.
        /// </summary>
        public Sprite spriteButtonJoinNormal;
        public Sprite spriteButtonJoinSelected;

        private bool _isLikeStatus;

        private Color32 _likeStatusColor;

        /// <summary>
        /// Both counts show "0" until Init runs.
        /// </summary>
        private string _favoriteCount = "0";
        
        private string _userSelectedCount = "0";
        
        private string _uploadDate;
        
        private string _name;
        
        private string _thumbnailUrl;
        
        private string _description;
        
        private bool _isCurrent;
        
        private string _label;

        private Sprite _spriteJoinButtonState;

        private bool _isJoinButton;
        
        private bool _isInviteButton;
        
        private bool _isFavoriteButton;
        
        /// <summary>
        /// These defaults hold until Init or UpdateButtonStates sets them. The leaderboard button
        /// starts hidden and the others start active.
        /// </summary>
        private bool _isActiveInviteButton = true;

        private bool _isActiveJoinButton = true;
        
        private bool _isActiveLeaderBoardButton = false;
        
        private bool _isActiveMusicPlayerButton = true;
        
        private bool _isInteractionMusicPlayerButton = true;
        
        
        /// <summary>
        /// These are the two values the IsLikeStatus setter writes into LikeStatusColor.
        /// </summary>
        private Color LikeColor = new Color(255, 0, 0, 1);
        private Color UnLikeColor = new Color(255, 255, 255, 1);

        /// <summary>
        /// The setter always runs, even for an unchanged value. It first sets LikeStatusColor,
        /// which raises its own change, and then raises IsLikeStatus, so bound views get two
        /// notifications in that order.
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
                }
                else
                {
                    LikeStatusColor = UnLikeColor;
                }
                OnPropertyChanged(nameof(IsLikeStatus));
            }
        }
        
        [Binding]
        public Color LikeStatusColor
        {
            get => _likeStatusColor;
            set
            {
                _likeStatusColor = value;
                OnPropertyChanged(nameof(LikeStatusColor));
            }
        }

        /// <summary>
        /// Setters that compare with Equals skip the notification when the value is unchanged.
        /// OnPropertyChanged() then gets the property name from CallerMemberName.
        /// </summary>
        [Binding]
        public string UploadDate
        {
            get => _uploadDate;
            set
            {
                if (Equals(_uploadDate, value)) return;
                _uploadDate = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// This setter has no equality check, so every assignment notifies.
        /// </summary>
        [Binding]
        public string FavoriteCount
        {
            get => _favoriteCount;
            set
            {
                _favoriteCount = value;
                OnPropertyChanged(nameof(FavoriteCount));
            }
        }
        
        [Binding]
        public string UserSelectedCount
        {
            get => _userSelectedCount;
            set
            {
                _userSelectedCount = value;
                OnPropertyChanged(nameof(UserSelectedCount));
            }
        }
        
        [Binding]
        public string Name
        {
            get => _name;
            set
            {
                if (Equals(_name, value)) return;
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
                if (Equals(_thumbnailUrl, value)) return;
                _thumbnailUrl = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public string Description
        {
            get => _description;
            set
            {
                if (Equals(_description, value)) return;
                _description = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public bool IsCurrent {
            get => _isCurrent;
            set {
                if (Equals(_isCurrent, value)) return;
                _isCurrent = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public string Label {
            get => _label;
            set {
                if (Equals(_label, value)) return;
                _label = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public Sprite SpriteJoinButtonState {
            get => _spriteJoinButtonState;
            set {
                if (Equals(_spriteJoinButtonState, value)) return;
                _spriteJoinButtonState = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public bool IsJoinButton {
            get => _isJoinButton;
            set {
                if (Equals(_isJoinButton, value)) return;
                _isJoinButton = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public bool IsInviteButton {
            get => _isInviteButton;
            set {
                if (Equals(_isInviteButton, value)) return;
                _isInviteButton = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public bool IsFavoriteButton {
            get => _isFavoriteButton;
            set {
                if (Equals(_isFavoriteButton, value)) return;
                _isFavoriteButton = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Like the other IsActive and IsInteraction setters, this notifies even when the value is
        /// unchanged.
        /// </summary>
        [Binding]
        public bool IsActiveInviteButton {
            get => _isActiveInviteButton;
            set {
                _isActiveInviteButton = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public bool IsActiveJoinButton {
            get => _isActiveJoinButton;
            set {
                _isActiveJoinButton = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public bool IsActiveLeaderBoardButton {
            get => _isActiveLeaderBoardButton;
            set {
                _isActiveLeaderBoardButton = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public bool IsActiveMusicPlayerButton {
            get => _isActiveMusicPlayerButton;
            set {
                _isActiveMusicPlayerButton = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public bool IsInteractionMusicPlayerButton {
            get => _isInteractionMusicPlayerButton;
            set {
                _isInteractionMusicPlayerButton = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Raised with true when the bound music player button calls OnClickShowMusicPlayerPanel.
        /// </summary>
        public event Action<bool> OnEventShowMusicPlayerPanel;
        
        [Binding]
        public void OnClickShowMusicPlayerPanel() {
            OnEventShowMusicPlayerPanel?.Invoke(true);
        }
        
        /// <summary>
        /// Fills every field from one world. Order matters, because Label, the join sprite and
        /// IsJoinButton all read IsCurrent, so IsCurrent is set first.
        /// </summary>
        public void Init(WorldData worldData)
        {
            // ThumbnailUrl skips equal values. Clearing it first means that showing the same world
            // twice still notifies twice ("" and then the URL), so the bound view sees the
            // thumbnail set again.
            ThumbnailUrl = "";
            // With no current world, nothing can match, so the world is never marked current.
            if (_clientDataStorage.GetCurrentWorld() != null)
            {
                IsCurrent = _clientDataStorage.GetCurrentWorld().WorldId == worldData.WorldId;    
            }
            else
            {
                IsCurrent = false;
            }

            Label = IsCurrent ? "Current World" : "Selected World";
            Name = worldData.Metadata.Name;
            ThumbnailUrl = worldData.Thumbnail;
            Description = worldData.Metadata.Description;
            
            SpriteJoinButtonState = IsCurrent ? spriteButtonJoinSelected : spriteButtonJoinNormal;
            
            // Compares the world id with the player's home world id. For the home world, join,
            // invite and favorite are hidden and music player interaction is off. Join is also
            // hidden for the current world, so a current world that is not home shows invite but
            // not join.
            bool isMyHome = worldData.WorldId.Equals(_clientDataStorage.PlayerProfile.UserHomeId);
            
            IsJoinButton = !isMyHome && !IsCurrent;
            IsInviteButton = !isMyHome;
            IsFavoriteButton = !isMyHome;
            IsInteractionMusicPlayerButton = !isMyHome;

            IsLikeStatus = worldData.IsLikes;
            // Likes are shown as the raw number, while joins are shortened by FormatNumber.
            FavoriteCount = worldData.Likes.ToString();
            UserSelectedCount = FormatNumber(worldData.Joins);
            
            // Upload Date
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("en-US");
            // UpdatedAt is turned into text and parsed back with the current culture. If that
            // works, it is written with en-US month names as a three-letter month, a two-digit day
            // and a four-digit year. If not, "Not specified" is shown.
            if (DateTime.TryParse(worldData.UpdatedAt.ToString(), out DateTime dateTime)) {
                UploadDate = dateTime.ToString("MMM dd, yyyy", provider);
            }
            else {
                UploadDate = "Not specified";
            }
        }
        
        /// <summary>
        /// Missing stage light data counts as a world that is not a music world.
        /// </summary>
        private bool IsMusicWorld(StageLightData stageLightData)
        {
            return stageLightData != null && stageLightData.IsStageWorld;
        }
        
        /// <summary>
        /// A music world shows the leaderboard and music player buttons and hides join and invite.
        /// Any other world gets the reverse.
        /// </summary>
        private void UpdateButtonStates(StageLightData stageLightData)
        {
            if (IsMusicWorld(stageLightData))
            {
                IsActiveJoinButton = false;
                IsActiveInviteButton = false;
                IsActiveLeaderBoardButton = true;
                IsActiveMusicPlayerButton = true;
            }
            else 
            {
                IsActiveJoinButton = true;
                IsActiveInviteButton = true;
                IsActiveLeaderBoardButton = false;
                IsActiveMusicPlayerButton = false;
            }
        }
        
        /// <summary>
        /// Divides by the largest unit that fits and formats with "0.#", which keeps at most one
        /// decimal place. For example, 999 stays "999", 1500 becomes "1.5K", 12345 becomes "12.3K"
        /// and 2000000 becomes "2M". Negative numbers are below 1000 and are printed as they are.
        /// </summary>
        private string FormatNumber(long number)
        {
            if (number < 1000)
            {
                return number.ToString();
            }
            else if (number < 1000000)
            {
                double formatted = number / 1000.0;
                return formatted.ToString("0.#") + "K";
            }
            else if (number < 1000000000)
            {
                double formatted = number / 1000000.0;
                return formatted.ToString("0.#") + "M";
            }
            else
            {
                double formatted = number / 1000000000.0;
                return formatted.ToString("0.#") + "B";
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// When no name is passed, CallerMemberName supplies the calling property's name.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Compares with the default EqualityComparer. It returns false and raises nothing when the
        /// values are equal; otherwise it stores the value, notifies and returns true.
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
