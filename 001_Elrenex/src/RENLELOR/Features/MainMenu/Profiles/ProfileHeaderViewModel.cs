/*
 * Backs a profile header screen through UnityWeld bindings. SetupData fills the name, ID, counts,
 * dates and thumbnails from a ProfileData and shows either the own-profile or the other-profile
 * panel. Setting FriendType parses a UserType name and decides which of the action button, the
 * More dropdown and the accept/reject group appear, and what the action button says. Button clicks
 * and dropdown picks become OnActionTriggered events carrying a FriendActionType, so listeners do
 * the actual friend, follow or block work. Every bound property raises PropertyChanged so bound
 * views refresh.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Elrenex;
using Elrenex.Core.Ioc;
using Elrenex.Service.Avatar.Types;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Datas;
using TORREBEX.UI.Features.Common;
using RENLELOR.Features.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;
using VContainer;

namespace RENLELOR.Features.MainMenu.Profiles
{

    [Injectable(Elrenex.Core.Ioc.Scope.CLIENT_ROOT)]
    [Binding]
    public class ProfileHeaderViewModel : MonoBehaviour, INotifyPropertyChanged
    {
        private bool _isButtonCurrentAvatarCard;
        /// <summary>
        /// Starts true so the accept/reject group is clickable; Accept and Reject switch it to
        /// false, and nothing in this class sets it back.
        /// </summary>
        private bool _isResponseButtonsStatus = true;
        private bool _isAddFriendButtonStatus = true;
        /// <summary>
        /// These three flags mirror the visibility of the action button, the More dropdown and the
        /// response group; SetupActionButton resets all of them to false before choosing.
        /// </summary>
        private bool _isEnableActionButton = true;
        private bool _isEnableDropListButton = true;
        private bool _isEnableDropResponeButton = true;
        /// <summary>
        /// Starts true, so IsMyProfile reports the own-profile case until SetupData runs.
        /// </summary>
        private bool _isMyProfile = true;
        /// <summary>
        /// Own-profile and other-profile panels; ConfigureProfileVisibility keeps exactly one of
        /// the two active.
        /// </summary>
        [SerializeField] GameObject _taskMyProfile;
        [SerializeField] GameObject _taskStrangerProfile;
        [SerializeField] GameObject _taskAddStranger;
        [SerializeField] GameObject _taskResponseAddFriend;
        [SerializeField] GameObject _dropResponseButton;
        [SerializeField] GameObject _dropListButton;
        [SerializeField] GameObject _actionButton;
        [SerializeField] TMP_Dropdown _droplist;

        [SerializeField] GameObject popupParent;
        [SerializeField] Sprite SpritePopupBlock;
        [SerializeField] Sprite SpritePopupUnFriend;
        [SerializeField] Sprite SpritePopupResponse;
        [SerializeField] Sprite SpriteAlertTickIcon;
        [SerializeField] Sprite SpriteAlertIconWarning;
        /// <summary>
        /// Filled by VContainer field injection; SetCurrentWorldData reads it, so it must be
        /// injected before SetupData is called for the local player.
        /// </summary>
        [Inject] private ClientDataStorage _clientDataStorage;
        private ProfileData _profileData;
        public ProfileData ProfileData => _profileData;
        public string InvitationId;
        /// <summary>
        /// Raised by the HandleOnClick handlers with this instance and the chosen action; the
        /// handlers only report the choice and leave the outcome to listeners.
        /// </summary>
        public event Action<ProfileHeaderViewModel, FriendActionType> OnActionTriggered;
        private bool _isBlock;
        private string _blockState;
        private bool _isFollow;
        private string _followState;
        private string _friendType;
        private string _profileId;
        private string _name;
        private string _thumbNailUrl;
        private string _actionButtonText;
        private bool _isActionButtonVisible;
        private string _worldNoDataMessage;
        private string _currentWorldId;
        private string _worldName;
        private string _worldThumbnailUrl;
        private string _friendCount;
        private string _followingCount;
        private bool _isLikeStatus;
        /// <summary>
        /// Red for a liked avatar and white otherwise; IsLikeStatus picks one and stores it in
        /// LikeStatusColor.
        /// </summary>
        private readonly Color LikeColor = new Color32(255, 0, 0, 255);
        private readonly Color UnLikeColor = new Color32(255, 255, 255, 255);
        private Color32 _likeStatusColor;
        private string _titleFavorite = "Favorite";
        private bool _isStatus;
        /// <summary>
        /// Green for a public avatar and grey for a private one, chosen by IsStatus.
        /// </summary>
        private readonly Color publicStatusColor = new Color32(0, 171, 85, 255);
        private readonly Color privateStatusColor = new Color32(77, 81, 91, 255);
        private Color32 _statusColor;
        private string _avatarCardThumbNailUrl;
        private string _avatarCardName;
        /// <summary>
        /// The counts start as the text "0" so the card shows a number before
        /// SetCurrentAvatarCardData runs.
        /// </summary>
        private string _avatarCardFavoriteCount = "0";
        private string _avatarCardUserSelectedCount = "0";

        public event Action<bool> OnActionClickLikeAvatar;
        public event Action<bool> OnActionClickUseAvatar;
        public event Action<bool> OnActionClickViewDetailAvatar;
        public event Action<bool> OnActionClickViewDetailWorld;

        [Binding]
        public bool IsButtonCurrentAvatarCard
        {
            get => _isButtonCurrentAvatarCard;
            // Unlike the guarded setters below, this one raises PropertyChanged on every set, even
            // when the value is unchanged.
            set
            {
                _isButtonCurrentAvatarCard = value;
                OnPropertyChanged(nameof(IsButtonCurrentAvatarCard));
            }
        }

        [Binding]
        public bool IsResponseButtonsStatus
        {
            get => _isResponseButtonsStatus;
            set
            {
                // The early return means the CanvasGroup is touched only on a real change, which
                // is why UpdateButtonStates reapplies the stored value when it shows the group.
                if (_isResponseButtonsStatus == value) return;
                _isResponseButtonsStatus = value;
                UpdateResponseButtonsInteractable(value);
                OnPropertyChanged(nameof(IsResponseButtonsStatus));
            }
        }

        /// <summary>
        /// Turns clicks on the whole response group on or off through a CanvasGroup on
        /// _dropResponseButton, adding one the first time; with interactable and blocksRaycasts
        /// false, child Selectables stop reacting.
        /// </summary>
        private void UpdateResponseButtonsInteractable(bool interactable)
        {
            // Обновляем интерактивность для двух кнопок Accept и Reject
            if (_dropResponseButton == null) return;
            var canvasGroup = _dropResponseButton.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
                canvasGroup = _dropResponseButton.AddComponent<CanvasGroup>();
            canvasGroup.interactable = interactable;
            canvasGroup.blocksRaycasts = interactable;
        }

        [Binding]
        public bool IsAddFriendButtonStatus
        {
            get => _isAddFriendButtonStatus;
            set
            {
                // Set to false by HandleOnClickAddFriend; nothing in this class turns it back on.
                _isAddFriendButtonStatus = value;
                OnPropertyChanged(nameof(IsAddFriendButtonStatus));
            }
        }
        //Setup state base on swich
        [Binding]
        public bool IsEnableActionButton
        {
            get => _isEnableActionButton;
            set
            {
                _isEnableActionButton = value;
                OnPropertyChanged(nameof(IsEnableActionButton));
            }
        }
        [Binding]
        public bool IsEnableDropListButton
        {
            get => _isEnableDropListButton;
            set
            {
                _isEnableDropListButton = value;
                OnPropertyChanged(nameof(IsEnableDropListButton));
            }
        }
        [Binding]
        public bool IsEnableDropResponeButton
        {
            get => _isEnableDropResponeButton;
            set
            {
                _isEnableDropResponeButton = value;
                OnPropertyChanged(nameof(IsEnableDropResponeButton));
            }
        }
        /// <summary>
        /// Paired with OnDisable so re-enabling the object never adds a second listener; _droplist
        /// must be assigned, because it is used here without a null check.
        /// </summary>
        private void OnEnable()
        {
            // The dropdown is the only source of Unfriend, Follow and Block picks from the list.
            _droplist.onValueChanged.AddListener(OnDropdownValueChanged);
        }
        private void OnDisable()
        {
            _droplist.onValueChanged.RemoveListener(OnDropdownValueChanged);
        }
        /// <summary>
        /// Decides from a UserType name which controls show. It clears all three flags, turns on
        /// the ones for that type, then pushes them to the GameObjects, rebuilds the dropdown and
        /// sets the action label. For example, RequestReceivedUser shows the response group and the
        /// dropdown, while BlockedUser shows only the action button.
        /// </summary>
        private void SetupActionButton(string userType)
        {
            IsEnableActionButton = false;
            IsEnableDropListButton = false;
            IsEnableDropResponeButton = false;

            // Enum.Parse throws for a null string or a name that is not a UserType member, so
            // FriendType must hold one of those names.
            var type = (UserType)Enum.Parse(typeof(UserType), userType);
            switch (type)
            {
                case UserType.FriendUser:
                    IsEnableDropListButton = true;
                    break;
                case UserType.FriendRequestUser:
                    IsEnableActionButton = true;
                    IsEnableDropListButton = true;
                    break;
                case UserType.RequestReceivedUser:
                    IsEnableDropResponeButton = true;
                    IsEnableDropListButton = true;
                    break;
                case UserType.StrangerUser:
                    IsEnableActionButton = true;
                    IsEnableDropListButton = true;
                    break;
                case UserType.BlockedUser:
                    IsEnableActionButton = true;
                    break;
            }

            // Runs after the switch so the GameObjects see the final flags; a type outside the
            // switch leaves all three controls hidden and the label unchanged.
            UpdateButtonStates();
            SetupDropDownListButton(type);
            UpdateActionButtons(type);
        }

        private void UpdateButtonStates()
        {
            // Each reference is null-checked, so any of the three objects may be left unassigned.
            if (_actionButton != null)
                _actionButton.SetActive(IsEnableActionButton);

            if (_dropListButton != null)
                _dropListButton.SetActive(IsEnableDropListButton);

            if (_dropResponseButton != null)
            {
                _dropResponseButton.SetActive(IsEnableDropResponeButton);
                // При активации кнопки, устанавливаем правильную интерактивность
                if (IsEnableDropResponeButton)
                {
                    UpdateResponseButtonsInteractable(_isResponseButtonsStatus);
                }
            }
        }

        /// <summary>
        /// Last type passed to SetupDropDownListButton; OnDropdownValueChanged uses it to map an
        /// option index back to an action.
        /// </summary>
        private UserType currentUserType;

        /// <summary>
        /// Rebuilds the More options. Friends get Unfriend followed by the follow entry, and every
        /// other type gets only the follow entry, whose text comes from IsFollow at rebuild time.
        /// </summary>
        private void SetupDropDownListButton(UserType userType)
        {
            if (_droplist == null) return;
            currentUserType = userType;

            _droplist.ClearOptions();
            var options = new System.Collections.Generic.List<TMP_Dropdown.OptionData>();
            string followText = IsFollow ? "Unfollow" : "Follow";
            if (userType == UserType.FriendUser)
            {
                options.Add(new TMP_Dropdown.OptionData("Unfriend"));
                options.Add(new TMP_Dropdown.OptionData(followText));
            }
            else
            {
                options.Add(new TMP_Dropdown.OptionData(followText));
            }

            _droplist.AddOptions(options);
            // A value of -1 leaves no option picked, and the caption is overwritten with "More",
            // so the dropdown reads as a menu rather than showing a choice.
            _droplist.value = -1;
            _droplist.captionText.text = "More";
        }

        private void OnDropdownValueChanged(int index)
        {
            // Negative indexes are ignored, which also covers the -1 reset if it reaches this
            // listener.
            if (index < 0) return;
            var _ = _droplist.options[index].text;

            // Indexes follow the order built in SetupDropDownListButton: for a friend, 0 is
            // Unfriend and 1 is the follow entry; for other types, 0 is the follow entry.
            if (currentUserType == UserType.FriendUser)
            {
                switch (index)
                {
                    case 0:
                        HandleOnClickUnFriend();
                        break;
                    case 1:
                        HandleOnClickFollow();
                        break;
                    case 2:
                        HandleOnClickBlock();
                        break;
                }
            }
            else
            {
                switch (index)
                {
                    case 0:
                        HandleOnClickFollow();
                        break;
                    case 1:
                        HandleOnClickBlock();
                        break;
                }
            }

            // Resets the control after handling so the caption goes back to "More" instead of the
            // picked option's text.
            _droplist.value = -1;
            _droplist.captionText.text = "More";
        }

        /// <summary>
        /// Sets the action button label for each type; OnActionButtonClick runs the matching
        /// handler for the same type, so StrangerUser shows AddFriend and runs
        /// HandleOnClickAddFriend.
        /// </summary>
        private void UpdateActionButtons(UserType userType)
        {
            switch (userType)
            {
                case UserType.FriendUser:
                    ActionButtonText = "UnFriend";
                    break;
                case UserType.FriendRequestUser:
                    ActionButtonText = "Cancel";
                    break;
                case UserType.RequestReceivedUser:
                    ActionButtonText = "Accept";
                    break;
                case UserType.StrangerUser:
                    ActionButtonText = "AddFriend";
                    break;
                case UserType.BlockedUser:
                    ActionButtonText = "UnBlock";
                    break;
            }
        }

        [Binding]
        public bool IsBlock
        {
            get => _isBlock;
            set
            {
                // Unchanged values return early, so BlockState and the dropdown are refreshed only
                // on a real change.
                if (_isBlock == value) return;
                _isBlock = value;
                // BlockState holds the label for the next action: Unblock while blocked, Block
                // otherwise.
                BlockState = value ? "Unblock" : "Block";
                OnPropertyChanged(nameof(IsBlock));
                // The dropdown is rebuilt only once FriendType has been stored, because
                // currentUserType holds a chosen type only after SetupActionButton has run.
                if (!string.IsNullOrEmpty(_friendType))
                    SetupDropDownListButton(currentUserType);
            }
        }

        [Binding]
        public string BlockState
        {
            get => _blockState;
            set
            {
                _blockState = value;
                OnPropertyChanged(nameof(BlockState));
            }
        }

        [Binding]
        public bool IsFollow
        {
            get => _isFollow;
            set
            {
                if (_isFollow == value) return;
                _isFollow = value;
                // The label is updated before the dropdown is rebuilt; the rebuilt follow entry
                // reads IsFollow, so it flips between Follow and Unfollow.
                FollowState = value ? "Unfollow" : "Follow";
                OnPropertyChanged(nameof(IsFollow));
                if (!string.IsNullOrEmpty(_friendType))
                    SetupDropDownListButton(currentUserType);
            }
        }

        [Binding]
        public string FollowState
        {
            get => _followState;
            set
            {
                _followState = value;
                OnPropertyChanged(nameof(FollowState));
            }
        }

        [Binding]
        public string FriendType
        {
            get => _friendType;
            set
            {
                // SetupActionButton runs before the equality check, so assigning the same type
                // again still rebuilds the buttons and dropdown; only the PropertyChanged event is
                // skipped.
                SetupActionButton(value);
                if (Equals(_friendType, value)) return;
                _friendType = value;
                OnPropertyChanged(nameof(FriendType));
            }
        }

        [Binding]
        public string ProfileID
        {
            get => _profileId;
            set
            {
                if (Equals(_profileId, value)) return;
                _profileId = value;
                OnPropertyChanged(nameof(ProfileID));
            }
        }

        [Binding]
        public bool IsMyProfile
        {
            get => _isMyProfile;
            set
            {
                if (Equals(_isMyProfile, value)) return;
                _isMyProfile = value;
                OnPropertyChanged(nameof(IsMyProfile));
            }
        }

        [Binding]
        public string ProfileName
        {
            get => _name;
            set
            {
                if (Equals(_name, value)) return;
                _name = value;
                OnPropertyChanged(nameof(ProfileName));
            }
        }

        [Binding]
        public string ThumbnailUrl
        {
            get => _thumbNailUrl;
            set
            {
                _thumbNailUrl = value;
                OnPropertyChanged(nameof(ThumbnailUrl));
            }
        }

        [Binding]
        public string ActionButtonText
        {
            get => _actionButtonText;
            // SetField fills in the property name through CallerMemberName and raises nothing when
            // the text is unchanged.
            set => SetField(ref _actionButtonText, value);
        }

        [Binding]
        public bool IsActionButtonVisible
        {
            get => _isActionButtonVisible;
            private set => SetField(ref _isActionButtonVisible, value);
        }

        [Binding]
        public string WorldNoDataMessage
        {
            get => _worldNoDataMessage;
            set
            {
                _worldNoDataMessage = value;
                OnPropertyChanged(nameof(WorldNoDataMessage));
            }
        }

        [Binding]
        public string CurrentWorldId
        {
            get => _currentWorldId;
            set
            {
                _currentWorldId = value;
                OnPropertyChanged(nameof(CurrentWorldId));
            }
        }

        [Binding]
        public string WorldName
        {
            get => _worldName;
            set
            {
                _worldName = value;
                OnPropertyChanged(nameof(WorldName));
            }
        }

        [Binding]
        public string WorldThumbnailUrl
        {
            get => _worldThumbnailUrl;
            set
            {
                _worldThumbnailUrl = value;
                OnPropertyChanged(nameof(WorldThumbnailUrl));
            }
        }

        [Binding]
        public string FriendCount
        {
            get => _friendCount;
            set
            {
                _friendCount = value;
                OnPropertyChanged(nameof(FriendCount));
            }
        }

        [Binding]
        public string FollowingCount
        {
            get => _followingCount;
            set
            {
                _followingCount = value;
                OnPropertyChanged(nameof(FollowingCount));
            }
        }

        [Binding]
        public bool IsLikeStatus
        {
            get => _isLikeStatus;
            set
            {
                _isLikeStatus = value;
                // Setting the like state also sets the colour and the menu title: true gives red
                // and UnFavorite, false gives white and Favorite.
                if (value == true)
                {
                    LikeStatusColor = LikeColor;
                    TitleFavorite = "UnFavorite";
                }
                else
                {
                    LikeStatusColor = UnLikeColor;
                    TitleFavorite = "Favorite";
                }
                OnPropertyChanged(nameof(IsLikeStatus));
            }
        }

        /// <summary>
        /// The setter takes a Color but stores it in a Color32 field, so channels are rounded to
        /// bytes; the like and status colours come from byte values and keep them.
        /// </summary>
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

        [Binding]
        public string TitleFavorite
        {
            get => _titleFavorite;
            set
            {
                _titleFavorite = value;
                OnPropertyChanged(nameof(TitleFavorite));
            }
        }

        [Binding]
        public bool IsStatus
        {
            get => _isStatus;
            set
            {
                _isStatus = value;
                // True means public and picks the green colour; false picks the grey one.
                if (value == true)
                {
                    StatusColor = publicStatusColor;
                }
                else
                {
                    StatusColor = privateStatusColor;
                }
                OnPropertyChanged(nameof(IsStatus));
            }
        }

        [Binding]
        public Color StatusColor
        {
            get => _statusColor;
            set
            {
                _statusColor = value;
                OnPropertyChanged(nameof(StatusColor));
            }
        }

        [Binding]
        public string AvatarCardThumbnailUrl
        {
            get => _avatarCardThumbNailUrl;
            set
            {
                _avatarCardThumbNailUrl = value;
                OnPropertyChanged(nameof(AvatarCardThumbnailUrl));
            }
        }

        [Binding]
        public string AvatarCardName
        {
            get => _avatarCardName;
            set
            {
                _avatarCardName = value;
                OnPropertyChanged(nameof(AvatarCardName));
            }
        }

        [Binding]
        public string AvatarCardFavoriteCount
        {
            get => _avatarCardFavoriteCount;
            set
            {
                _avatarCardFavoriteCount = value;
                OnPropertyChanged(nameof(AvatarCardFavoriteCount));
            }
        }
        [Binding]
        public string AvatarCardUserSelectedCount
        {
            get => _avatarCardUserSelectedCount;
            set
            {
                _avatarCardUserSelectedCount = value;
                OnPropertyChanged(nameof(AvatarCardUserSelectedCount));
            }
        }
        /// <summary>
        /// Fills the avatar card from a response. versions must hold at least one entry, because
        /// the first one supplies the thumbnail, and the URL gets a size=160 query appended.
        /// </summary>
        public void SetCurrentAvatarCardData(AvatarVersionsResponse avatar)
        {
            AvatarCardThumbnailUrl = avatar.versions[0].thumbnailUrl + "?size=160";
            AvatarCardName = avatar.name;
            // IsLikeStatus and IsStatus run their setters here, so the colours and the favourite
            // title follow the response too.
            IsLikeStatus = avatar.userLiked;
            AvatarCardFavoriteCount = avatar.likedCount.ToString();
            AvatarCardUserSelectedCount = avatar.selectedCount.ToString();
            IsStatus = avatar.@public;
        }
        /// <summary>
        /// These four avatar and world clicks raise their own events rather than OnActionTriggered.
        /// </summary>
        [Binding]
        public void OnClickLikeAvatar()
        {
            OnActionClickLikeAvatar?.Invoke(this);
        }
        [Binding]
        public void OnClickUseAvatar()
        {
            OnActionClickUseAvatar?.Invoke(this);
        }
        [Binding]
        public void OnClickViewDetailAvatar()
        {
            OnActionClickViewDetailAvatar?.Invoke(this);
        }
        [Binding]
        public void OnClickViewDetailWorld()
        {
            OnActionClickViewDetailWorld?.Invoke(this);
        }

        private string _joinedDate;
        private string _gender;
        private string _birthDate;
        private string _country;

        [Binding]
        public string JoinedDate
        {
            get => _joinedDate;
            set
            {
                // Equal values return early, so repeated SetupData calls with the same profile
                // raise no events for these info fields.
                if (Equals(_joinedDate, value)) return;
                _joinedDate = value;
                OnPropertyChanged(nameof(JoinedDate));
            }
        }

        [Binding]
        public string Gender
        {
            get => _gender;
            set
            {
                if (Equals(_gender, value)) return;
                _gender = value;
                OnPropertyChanged(nameof(Gender));
            }
        }

        [Binding]
        public string BirthDate
        {
            get => _birthDate;
            set
            {
                if (Equals(_birthDate, value)) return;
                _birthDate = value;
                OnPropertyChanged(nameof(BirthDate));
            }
        }

        [Binding]
        public string Country
        {
            get => _country;
            set
            {
                if (Equals(_country, value)) return;
                _country = value;
                OnPropertyChanged(nameof(Country));
            }
        }

        // Method to set user profile info
        private void SetUserProfileInfor(ProfileData profileData)
        {
            // A fixed en-US culture keeps the output the same on any device: an English
            // three-letter month, a two-digit day and a four-digit year.
            var culture = new CultureInfo("en-US");
            
            // Set joined date from profile creation date
            if (DateTime.TryParse(profileData.CreatedAt.ToString(), out var createdDate))
            {
                // The value is first turned into text and parsed with the current culture; only
                // the output uses en-US.
                JoinedDate = createdDate.ToString("MMM dd, yyyy", culture);
            }
            else
            {
                // Any value that does not parse, including an empty one, shows "Not specified".
                JoinedDate = "Not specified";
            }
            
            // Set gender
            Gender = profileData.Gender;
            
            // Set birth date
            if (DateTime.TryParse(profileData.Birthday.ToString(), out var birthDate))
            {
                BirthDate = birthDate.ToString("MMM dd, yyyy", culture);
            }
            else
            {
                BirthDate = "Not specified";
            }
            
            // Set country
            Country = string.IsNullOrEmpty(profileData.Nation) ? "Not specified" : profileData.Nation;
        }

        /// <summary>
        /// Main entry for showing a profile: it stores the data, fills the bound fields, formats
        /// the info dates, picks the panel and, for the local player, loads the current world. It
        /// does not set FriendType, so the friend controls are configured separately.
        /// </summary>
        public void SetupData(ProfileData profileData, bool isLocalPlayer)
        {
            _profileData = profileData;
            IsMyProfile = isLocalPlayer;
            ProfileName = profileData.NickName;
            ProfileID = profileData.UserId;
            FriendCount = profileData.FriendCount.ToString();
            // The thumbnail URL gets a size=160 query; a null Thumbnail becomes just "?size=160".
            ThumbnailUrl = profileData.Thumbnail + "?size=160";
            
            // Set profile info
            SetUserProfileInfor(profileData);
            
            ConfigureProfileVisibility(isLocalPlayer);

            // World fields are written only for the local player; for other profiles they keep
            // whatever they held before.
            if (isLocalPlayer)
            {
                SetCurrentWorldData();
            }
        }

        /// <summary>
        /// Shows the own-profile panel for the local player and the other-profile panel otherwise;
        /// both references must be assigned.
        /// </summary>
        private void ConfigureProfileVisibility(bool isLocalPlayer)
        {
            _taskMyProfile.SetActive(isLocalPlayer);
            _taskStrangerProfile.SetActive(!isLocalPlayer);
        }

        private void SetCurrentWorldData()
        {
            var currentWorld = _clientDataStorage.GetCurrentWorld();
            // With no current world stored, the world fields are left as they were.
            if (currentWorld == null) return;

            WorldName = currentWorld.Metadata.Name;
            WorldThumbnailUrl = currentWorld.Thumbnail + "?size=160";
        }

        [Binding]
        public void HandleOnClickAddFriend()
        {
            // The label and the add-friend flag change before the event, so the button reads
            // "Sending ..." while listeners handle the request; nothing here restores them.
            ActionButtonText = "Sending ...";
            IsAddFriendButtonStatus = false;
            OnActionTriggered?.Invoke(this, FriendActionType.AddFriend);
        }
        [Binding]
        public void HandleOnClickBlock()
        {
            // The event kind comes from the current IsBlock value; the flag itself is not flipped
            // here and changes only when IsBlock is set.
            if (IsBlock == true)
            {
                OnActionTriggered?.Invoke(this, FriendActionType.UnBlock);
            }
            else
            {
                OnActionTriggered?.Invoke(this, FriendActionType.Block);
            }            
        }
        [Binding]
        public void HandleOnClickJoin()
        {
            OnActionTriggered?.Invoke(this, FriendActionType.Join);
        }
        [Binding]
        public void HandleOnClickChat()
        {
            OnActionTriggered?.Invoke(this, FriendActionType.Chat);
        }
        [Binding]
        public void HandleOnClickDetails()
        {
            OnActionTriggered?.Invoke(this, FriendActionType.Details);
        }
        [Binding]
        public void HandleOnClickUnFriend()
        {
            OnActionTriggered?.Invoke(this, FriendActionType.UnFriend);
        }
        [Binding]
        public void HandleOnClickCancel()
        {
            OnActionTriggered?.Invoke(this, FriendActionType.Cancel);
        }
        [Binding]
        public void HandleOnClickReject()
        {
            // The response group is disabled before the event, so a second Accept or Reject click
            // cannot reach it while the first is handled.
            IsResponseButtonsStatus = false;
            OnActionTriggered?.Invoke(this, FriendActionType.Reject);
        }
        [Binding]
        public void HandleOnClickAccept()
        {
            IsResponseButtonsStatus = false;
            OnActionTriggered?.Invoke(this, FriendActionType.Accept);
        }
        [Binding]
        public void HandleOnClickFollow()
        {
            // Chooses Unfollow or Follow from the current IsFollow; IsFollow itself is not changed
            // here.
            if (IsFollow == true)
            {
                OnActionTriggered?.Invoke(this, FriendActionType.Unfollow);
            }
            else
            {
                OnActionTriggered?.Invoke(this, FriendActionType.Follow);
            }
        }
        [Binding]
        public void OnActionButtonClick()
        {
            // FriendType is parsed on every click, so this throws if FriendType was never set;
            // each type runs the handler that matches the label UpdateActionButtons gave it.
            var type = (UserType)Enum.Parse(typeof(UserType), FriendType);
            switch (type)
            {
                case UserType.FriendUser:
                    HandleOnClickUnFriend();
                    break;
                case UserType.FriendRequestUser:
                    HandleOnClickCancel();
                    break;
                case UserType.RequestReceivedUser:
                    HandleOnClickAccept();
                    break;
                case UserType.StrangerUser:
                    HandleOnClickAddFriend();
                    break;
                case UserType.BlockedUser:
                    // For a blocked user this goes through HandleOnClickBlock, which raises
                    // UnBlock only if IsBlock is true and Block otherwise.
                    HandleOnClickBlock();
                    break;
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The parameter defaults to the caller's name, but the setters in this class pass nameof
        /// explicitly.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // Uses the default equality comparer for T, so strings compare by value and unchanged
            // values raise nothing; the return value tells whether the field changed.
            if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
