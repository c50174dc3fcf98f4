/*
 * Bindable profile panel that shows a player's name, thumbnail, status and friendship state, and
 * runs friend actions through the injected friend and profile services. Bound click handlers
 * either just raise their matching event or, for most friend actions, show a confirm popup in the
 * center window and wait for a yes. After the yes they call the service, update FriendType, hide
 * the popup, show a five-second alert toast and then raise the event. SetupData must run with
 * isLocalPlayer true before StatusIndex changes, because the status setter writes into the stored
 * profile data and sends it. Every bindable property notifies only when its value actually
 * changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Elrenex.Core.Ioc;
using Elrenex.Service.Profile;
using Elrenex._App.Shared.Datas.ProfileAPI;
using TORREBEX.UI.Features.Common;
using TORREBEX.UI.Features.MainMenu;
using TORREBEX.UI.Management;
using Elrenex.Core.Settings;
using TORREBEX.UI.Components;
using RENLELOR.Example;
using System.Net.Http.Headers;

using UnityEngine;
using UnityWeld.Binding;
using VContainer;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Binding]
    [Injectable(scope: Scope.CLIENT_ROOT)]
    public class ProfileViewModel : MonoBehaviour, INotifyPropertyChanged
    {
        /// <summary>
        /// Injected by VContainer. Every friend action awaits this client and treats a null result
        /// as failure.
        /// </summary>
        [Inject] private FriendServiceClient friendServiceClient = default;
        /// <summary>
        /// Used only by the StatusIndex setter, to push a changed display mode.
        /// </summary>
        [Inject] private ProfileServiceClient profileServiceClient = default;

        /// <summary>
        /// Shows and hides both the confirm popups and the alert toasts.
        /// </summary>
        [Inject] private PopupManager popupManager;
        [Inject] private WindowManager windowManager = default;

        /// <summary>
        /// Parent transform for the alert toasts, kept apart from the center window that hosts the
        /// confirm popups.
        /// </summary>
        [SerializeField] private GameObject popupParent;

        /// <summary>
        /// Confirm popup icons. The block icon serves both block and unblock, and the response icon
        /// serves both accept and reject.
        /// </summary>
        [SerializeField] private Sprite SpritePopupBlock;
        [SerializeField] private Sprite SpritePopupUnFriend;
        [SerializeField] private Sprite SpritePopupResponse;

        /// <summary>
        /// Toast icons. The tick is used only for an accepted request, and the warning icon is used
        /// for every other toast.
        /// </summary>
        [SerializeField] private Sprite SpriteAlertTickIcon;
        [SerializeField] private Sprite SpriteAlertIconWarning;

        /// <summary>
        /// Set only when SetupData is called for the local player. The StatusIndex setter reads it
        /// and changes it.
        /// </summary>
        private ProfileData profileData;

        /// <summary>
        /// Each event is raised by its matching bound handler. For friend actions it is raised only
        /// after the service call has returned a non-null result.
        /// </summary>
        public event Action OnClickJoin;
        public event Action OnClickChat;
        public event Action OnClickDetails;
        public event Action OnClickAddFriend;
        public event Action OnClickUnFriend;
        public event Action OnClickCancel;
        public event Action OnClickReject;
        public event Action OnClickAccept;
        public event Action OnClickBlock;
        public event Action OnClickUnBlock;

        [Binding]
        public bool IsMyProfile
        {
            get { return _isMyProfile; }
            set
            {
                if (Equals(_isMyProfile, value)) return;
                _isMyProfile = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string ProfileName
        {
            get { return _name; }
            set
            {
                if (Equals(_name, value)) return;
                _name = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string ProfileNameTitle
        {
            get { return _nameTitle; }
            set
            {
                if (Equals(_nameTitle, value)) return;
                _nameTitle = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string ProfileID
        {
            get { return _profileId; }
            set
            {
                if (Equals(_profileId, value)) return;
                _profileId = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string Gender
        {
            get { return _gender; }
            set
            {
                if (Equals(_gender, value)) return;
                _gender = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string InvitationId
        {
            get { return _invitationId; }
            set
            {
                if (Equals(_invitationId, value)) return;
                _invitationId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// An index into StatusType. On a change, the value is first mapped to a display-mode
        /// string and sent if needed; only then is the new index stored and announced.
        /// </summary>
        [Binding]
        public int StatusIndex
        {
            get { return _statusIndex; }
            set
            {
                if (_statusIndex == value)
                    return;
                // The enum name upper-cased is sent as DisplayMode, e.g. Away becomes "AWAY";
                // DoNotDisturb is sent as "BUSY".
                var status = (StatusType)value == StatusType.DoNotDisturb ? "BUSY" : ((StatusType)value).ToString().ToUpper();
                Debug.Log("StatusIndex: " + ((StatusType)value).ToString().ToUpper());
                // profileData must already be set. Only a real change of display mode is sent.
                // Example: SetStatus("BUSY") on a profile whose DisplayMode is already "BUSY" sets
                // the index to 2 with no service call, while setting 1 on an "ONLINE" profile
                // stores "AWAY" and calls UpdateProfile.
                if (status != profileData.DisplayMode)
                {
                    profileData.DisplayMode = status;
                    profileServiceClient.UpdateProfile(profileData);
                }

                _statusIndex = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string FriendCount
        {
            get { return _isFriendCount; }
            set
            {
                if (Equals(_isFriendCount, value)) return;
                _isFriendCount = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string GroupCount
        {
            get { return _isGroupCount; }
            set
            {
                if (Equals(_isGroupCount, value)) return;
                _isGroupCount = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string JoinedDate
        {
            get { return _isJoined; }
            set
            {
                if (Equals(_isJoined, value)) return;
                _isJoined = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string Birthday
        {
            get { return _isBirthday; }
            set
            {
                if (Equals(_isBirthday, value)) return;
                _isBirthday = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public bool IsBlocked
        {
            get { return _isBlocked; }
            set
            {
                if (Equals(_isBlocked, value)) return;
                _isBlocked = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public bool IsFriend
        {
            get { return _isFriend; }
            set
            {
                if (Equals(_isFriend, value)) return;
                _isFriend = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string ThumbnailUrl
        {
            get { return _thumbNailUrl; }
            set
            {
                if (Equals(_thumbNailUrl, value)) return;
                _thumbNailUrl = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string Region
        {
            get { return _region; }
            set
            {
                if (Equals(_region, value)) return;
                _region = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string Nation
        {
            get { return _nation; }
            set
            {
                if (Equals(_nation, value)) return;
                _nation = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds a UserType name as a string, e.g. "FriendUser", so bindings can compare against
        /// it. The friend actions and TypeUser set it.
        /// </summary>
        [Binding]
        public string FriendType
        {
            get { return _friendType; }
            set
            {
                if (Equals(_friendType, value)) return;
                _friendType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set together with StatusIndex by SetStatus, with one color per known status.
        /// </summary>
        [Binding]
        public Color StatusColor
        {
            get => _statusColor;
            set
            {
                if (Equals(_statusColor, value)) return;
                _statusColor = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Raises OnClickJoin and nothing else, leaving the work to subscribers. Chat, details and
        /// cancel follow the same pattern.
        /// </summary>
        [Binding]
        public virtual void HandleOnClickJoin()
        {
            OnClickJoin?.Invoke();
        }

        [Binding]
        public virtual void HandleOnClickChat()
        {
            OnClickChat?.Invoke();
        }

        [Binding]
        public virtual void HandleOnClickDetails()
        {
            OnClickDetails?.Invoke();
        }

        /// <summary>
        /// Sends the invite straight away, with no confirm popup. The first argument is an empty
        /// string and the target is ProfileID. A non-null result sets FriendType to
        /// FriendRequestUser and raises OnClickAddFriend. A null result becomes an exception that
        /// is rethrown, so neither of those happens.
        /// </summary>
        [Binding]
        public virtual async void HandleOnClickAddFriend()
        {
            try
            {
                var result = await friendServiceClient.SendInviteFriendRequest("", ProfileID.ToString());
                if (result == null)
                {
                    throw new Exception("Failed to add friend request");
                }

                FriendType = UserType.FriendRequestUser.ToString();
                OnClickAddFriend?.Invoke();


            }
            catch (Exception ex)
            {
                throw;
            }
        }

        [Binding]
        public virtual void HandleOnClickCancel()
        {
            OnClickCancel?.Invoke();
        }

        /// <summary>
        /// Shows the confirm popup and returns as soon as the answer handler is attached. The
        /// actual rejection runs later, inside the handler, when the popup raises OnActionConfirm.
        /// </summary>
        [Binding]
        public virtual async void HandleOnClickReject()
        {
            // call api
            var popupconfig = new PopupConfig
            {
                Title = "Accept/reject friend request?",
                Message = "Are you sure you want to accept/reject friend request?",
                Icon = SpritePopupResponse
            };

            // The popup is opened under the CenterWindow's transform. The returned instance is
            // captured so the handler can detach itself from it.
            var confirmPopupResult = await popupManager.Show<ProfileConfirmPopup>(windowManager.GetWindow<CenterWindow>().transform, config: popupconfig);
            var confirmPopup = confirmPopupResult;
            // Declared before it is assigned so the lambda can refer to itself when unsubscribing.
            Action<bool> confirmHandler = null;
            confirmHandler = async (isConfirm) =>
            {
                // remove listener event
                confirmPopup.OnActionConfirm -= confirmHandler;
                if (!isConfirm)
                    return;

                try
                {
                    // call api
                    var result = await friendServiceClient.RejectFriendRequest("", ProfileID.ToString(), InvitationId);

                    if (result == null)
                    {
                        throw new Exception("Failed to reject friend request");
                    }

                    // FriendType changes first so bindings update, then the popup hides, then the
                    // toast is shown, and the public event fires last.
                    FriendType = UserType.StrangerUser.ToString();
                    await popupManager.Hide<ProfileConfirmPopup>();
                    OnListenerFriendItemReject();
                    OnClickReject?.Invoke();


                }
                catch (Exception ex)
                {
                    throw;
                }
            };

            confirmPopup.OnActionConfirm += confirmHandler;
        }

        /// <summary>
        /// Same confirm flow and popup texts as reject. On success FriendType becomes FriendUser
        /// and the accepted toast is shown.
        /// </summary>
        [Binding]
        public virtual async void HandleOnClickAccept()
        {
            // call api
            var popupconfig = new PopupConfig
            {
                Title = "Accept/reject friend request?",
                Message = "Are you sure you want to accept/reject friend request?",
                Icon = SpritePopupResponse
            };
            var confirmPopupResult = await popupManager.Show<ProfileConfirmPopup>(windowManager.GetWindow<CenterWindow>().transform, config: popupconfig);
            var confirmPopup = confirmPopupResult;
            Action<bool> confirmHandler = null;
            confirmHandler = async (isConfirm) =>
            {
                // remove listener event
                confirmPopup.OnActionConfirm -= confirmHandler;
                if (!isConfirm)
                    return;

                try
                {
                    // call api
                    var result = await friendServiceClient.AcceptFriendRequest("", ProfileID.ToString(), InvitationId);

                    if (result == null)
                    {
                        throw new Exception("Failed to accept friend request");
                    }

                    FriendType = UserType.FriendUser.ToString();
                    await popupManager.Hide<ProfileConfirmPopup>();
                    OnListenerFriendItemAccept();

                    OnClickAccept?.Invoke();
                }
                catch (Exception ex)
                {
                    throw;
                }
            };

            confirmPopup.OnActionConfirm += confirmHandler;

        }

        /// <summary>
        /// Confirms first, then blocks by ProfileID. Success sets FriendType to BlockedUser, hides
        /// the popup and shows the shared block/unblock toast.
        /// </summary>
        [Binding]
        public virtual async void HandleOnClickBlock()
        {
            var popupconfig = new PopupConfig
            {
                Title = "Block user!",
                Message = "Are you sure you want to block/unblock this user?",
                Icon = SpritePopupBlock
            };
            var confirmPopupResult = await popupManager.Show<ProfileConfirmPopup>(windowManager.GetWindow<CenterWindow>().transform, config: popupconfig);
            var confirmPopup = confirmPopupResult;
            Action<bool> confirmHandler = null;
            confirmHandler = async (isConfirm) =>
            {
                // remove listener event
                confirmPopup.OnActionConfirm -= confirmHandler;
                if (!isConfirm)
                    return;
                try
                {
                    var result = await friendServiceClient.BlockFriendRequest(ProfileID.ToString());

                    if (result == null)
                    {
                        throw new Exception("Failed to bloked friend request");
                    }

                    FriendType = UserType.BlockedUser.ToString();
                    await popupManager.Hide<ProfileConfirmPopup>();
                    OnListenerFriendItemBlock();
                    OnClickBlock?.Invoke();
                }
                catch (Exception ex)
                {
                    throw;
                }
            };

            confirmPopup.OnActionConfirm += confirmHandler;
        }

        /// <summary>
        /// Uses the same popup texts and toast as block. On success IsBlocked is cleared before
        /// FriendType is recomputed from IsFriend.
        /// </summary>
        [Binding]
        public virtual async void HandleOnClickUnBlock()
        {
            var popupconfig = new PopupConfig
            {
                Title = "Block user!",
                Message = "Are you sure you want to block/unblock this user?",
                Icon = SpritePopupBlock
            };
            var confirmPopupResult = await popupManager.Show<ProfileConfirmPopup>(windowManager.GetWindow<CenterWindow>().transform, config: popupconfig);
            var confirmPopup = confirmPopupResult;
            Action<bool> confirmHandler = null;
            confirmHandler = async (isConfirm) =>
            {
                // remove listener event
                confirmPopup.OnActionConfirm -= confirmHandler;
                if (!isConfirm)
                    return;
                try
                {
                    var result = await friendServiceClient.UnBlockFriendRequest(ProfileID.ToString());

                    if (result == null)
                    {
                        throw new Exception("Failed to Unbloked friend request");
                    }

                    IsBlocked = false;
                    // Example: with IsFriend true the type goes back to "FriendUser"; with
                    // IsFriend false it becomes "StrangerUser".
                    FriendType = IsFriend == true ? UserType.FriendUser.ToString() : UserType.StrangerUser.ToString();
                    await popupManager.Hide<ProfileConfirmPopup>();
                    OnListenerFriendItemBlock();
                    OnClickUnBlock?.Invoke();
                }
                catch (Exception ex)
                {
                    throw;
                }

            };

            confirmPopup.OnActionConfirm += confirmHandler;

        }

        /// <summary>
        /// Confirms, then removes the friend by ProfileID. Success sets FriendType to StrangerUser
        /// and shows the no-longer-friends toast.
        /// </summary>
        [Binding]
        public virtual async void HandleOnClickUnFriend()
        {
            // call api
            var popupconfig = new PopupConfig
            {
                Title = "Unfriend?",
                Message = "Are you sure you want to unfriend this user?",
                Icon = SpritePopupUnFriend
            };

            var confirmPopupResult = await popupManager.Show<ProfileConfirmPopup>(windowManager.GetWindow<CenterWindow>().transform, config: popupconfig);
            var confirmPopup = confirmPopupResult;
            Action<bool> confirmHandler = null;
            confirmHandler = async (isConfirm) =>
            {
                // remove listener event
                confirmPopup.OnActionConfirm -= confirmHandler;
                if (!isConfirm)
                    return;

                try
                {
                    // call api
                    var result = await friendServiceClient.RemoveFriend(ProfileID.ToString());

                    if (result == null)
                    {
                        throw new Exception("Failed to accept friend request");
                    }

                    FriendType = UserType.StrangerUser.ToString();
                    await popupManager.Hide<ProfileConfirmPopup>();
                    OnListenerFriendItemUnfriend();
                    OnClickUnFriend?.Invoke();

                }
                catch (Exception ex)
                {
                    throw;
                }

            };

            confirmPopup.OnActionConfirm += confirmHandler;

        }

        /// <summary>
        /// Name and thumbnail are always updated, but the profile data is kept only for the local
        /// player, so StatusIndex can be changed only after a local setup.
        /// </summary>
        public void SetupData(ProfileData playerProfileData, bool isLocalPlayer, string friendType = "none")
        {
            if (isLocalPlayer)
            {
                profileData = playerProfileData;
            }

            ProfileName = playerProfileData.NickName;
            // The size query is appended as-is: a thumbnail base U becomes U?size=160. A null
            // Thumbnail yields just "?size=160".
            ThumbnailUrl = playerProfileData.Thumbnail + "?size=160";
        }

        /// <summary>
        /// Maps the friend status string through TypeUser and keeps the invitation id that accept
        /// and reject send.
        /// </summary>
        public void SetUpFriendType(UserShortData userShortData)
        {
            TypeUser(userShortData.FriendStatus);
            InvitationId = userShortData.InvitationId;
        }

        /// <summary>
        /// Maps a server display-mode string to a color and a StatusIndex. Setting the index may in
        /// turn send the mode back through UpdateProfile if it differs from profileData. Example:
        /// "AWAY" gives index 1. Unknown strings change nothing.
        /// </summary>
        private void SetStatus(string status)
        {
            switch (status)
            {
                case "ONLINE":
                    StatusColor = new Color32(80, 209, 178, 255);
                    StatusIndex = (int)StatusType.Online;
                    break;
                case "private":
                    StatusColor = new Color32(80, 209, 178, 255);
                    StatusIndex = (int)StatusType.Online;
                    break;
                case "INVISIBLE":
                    StatusColor = new Color32(236, 140, 86, 255);
                    StatusIndex = (int)StatusType.Invisible;
                    break;
                case "BUSY":
                    StatusColor = new Color32(226, 55, 56, 255);
                    StatusIndex = (int)StatusType.DoNotDisturb;
                    break;
                case "AWAY":
                    StatusColor = new Color32(77, 81, 91, 255);
                    StatusIndex = (int)StatusType.Away;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only the two strings below are handled; any other value leaves FriendType unchanged.
        /// </summary>
        private void TypeUser(string type)
        {
            switch (type)
            {
                case "StrangerUser":
                    // For "StrangerUser" the local flags win, checked blocked first, so a profile
                    // marked both blocked and friend shows as BlockedUser.
                    if (IsBlocked)
                        FriendType = UserType.BlockedUser.ToString();
                    else if (IsFriend)
                        FriendType = UserType.FriendUser.ToString();
                    else
                        FriendType = UserType.StrangerUser.ToString();
                    break;
                // The "pendding" status maps to RequestReceivedUser.
                case "pendding":
                    FriendType = UserType.RequestReceivedUser.ToString();
                    break;
                default:
                    break;
            }
        }

        #region PopupNews
        /// <summary>
        /// Each toast method catches its own exceptions, so a failed alert does not break the
        /// action that triggered it.
        /// </summary>
        private async void OnListenerFriendItemUnfriend()
        {
            try
            {
                // forceNew creates a new toast each time; it shows for 5 seconds.
                await popupManager.ShowWithDuration<AlertPopup>(popupParent.transform,
                forceNew: true,
                config: new PopupConfig
            {
                Message = $"You are no longer friends",
                Duration = 5f,
                Color = new Color32(39, 117, 255, 255),
                Icon = SpriteAlertIconWarning,
            });
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Same five-second, always-new toast setup as the others, with its own color and message.
        /// </summary>
        private async void OnListenerFriendItemReject()
        {
            try
            {
                await popupManager.ShowWithDuration<AlertPopup>(popupParent.transform,
                forceNew: true,
                config: new PopupConfig
                {
                    Message = $"Friend request rejected",
                    Duration = 5f,
                    Color = new Color32(226, 55, 56, 255),
                    Icon = SpriteAlertIconWarning,
                });
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// The only toast that uses the tick icon.
        /// </summary>
        private async void OnListenerFriendItemAccept()
        {
            try
            {
                await popupManager.ShowWithDuration<AlertPopup>(popupParent.transform,
            forceNew: true,
            config: new PopupConfig
            {
                Message = $"Friend request accepted",
                Duration = 5f,
                Color = new Color32(0, 171, 85, 255),
                Icon = SpriteAlertTickIcon,
            });
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Called after both block and unblock, which is why its message covers both actions.
        /// </summary>
        private async void OnListenerFriendItemBlock()
        {
            try
            {
                await popupManager.ShowWithDuration<AlertPopup>(popupParent.transform,
                forceNew: true,
                config: new PopupConfig
                {
                    Message = $"User has been blocked/unblocked",
                    Duration = 5f,
                    Color = new Color32(39, 117, 255, 255),
                    Icon = SpriteAlertIconWarning,
                });
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region Fields

        /// <summary>
        /// Starts true until a binding or caller sets it otherwise.
        /// </summary>
        private bool _isMyProfile = true;
        private string _name;
        private string _nameTitle;
        private string _profileId;
        private string _gender;
        private string _invitationId;
        private string _status;
        private int _statusIndex;
        private string _isFriendCount;
        private string _isGroupCount;
        private string _isJoined;
        private string _isBirthday;
        private bool _isBlocked;
        private bool _isFriend;
        private string _thumbNailUrl;
        private string _region;
        private string _nation;
        private string _friendType;
        private Color _statusColor;
        #endregion

        #region Handle Binding

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Generic form of the setters above. It compares using the type's default equality,
        /// assigns and notifies only on a change, and returns whether the value changed.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        #endregion

        #region ENUM

        /// <summary>
        /// The order fixes the integer values behind StatusIndex: Online 0, Away 1, DoNotDisturb 2,
        /// Invisible 3. Reordering the members changes what stored and bound indices mean.
        /// </summary>
        public enum StatusType
        {
            Online,
            Away,
            DoNotDisturb,
            Invisible,
        }
        #endregion
    }
}
