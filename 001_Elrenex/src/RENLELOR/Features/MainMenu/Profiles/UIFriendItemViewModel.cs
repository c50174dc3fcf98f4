/*
 * View model for one user row in the profile lists, bound to the UI through UnityWeld. The
 * constructor copies a UserShortData into bindable properties, turns the friend status string into
 * a UserType name and picks a status color. Join, chat, details and cancel only raise events, and
 * add friend calls the service at once. Accept, reject, block, unblock and unfriend first show a
 * ProfileConfirmPopup; on confirmation they call the service, update FriendType, hide the popup
 * and raise the matching event. The service clients and the two managers are plain properties that
 * the owner must set before any handler runs.
 */
using System;
using TORREBEX.UI.Components;
using TORREBEX.UI.Management;
using Elrenex.Service.Profile;
using Elrenex.Service.Worlds;
using UnityEngine;
using UnityWeld.Binding;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Shared.Datas;
using TORREBEX.UI.Features.Common;
using TORREBEX.UI.Features.DataFake;
using UnityEngine.Serialization;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Binding]
    public class UIFriendItemViewModel : BaseItemViewModel<UserShortData>
    {
        #region Event Handlers
        /// <summary>
        /// Every event passes the item itself, so a list that subscribes to many rows can tell
        /// which one was acted on.
        /// </summary>
        public event Action<UIFriendItemViewModel> OnClickJoin;
        public event Action<UIFriendItemViewModel> OnClickChat;
        public event Action<UIFriendItemViewModel> OnClickDetails;

        /// <summary>
        /// These fire only after the matching request has succeeded, except OnClickCancel, which
        /// fires without any request.
        /// </summary>
        public event Action<UIFriendItemViewModel> OnClickAddFriend;
        public event Action<UIFriendItemViewModel> OnClickUnFriend;
        public event Action<UIFriendItemViewModel> OnClickCancel;
        public event Action<UIFriendItemViewModel> OnClickReject;
        public event Action<UIFriendItemViewModel> OnClickAccept;
        public event Action<UIFriendItemViewModel> OnClickBlock;
        public event Action<UIFriendItemViewModel> OnClickUnBlock;

        #endregion


        #region Variables

        /// <summary>
        /// Filled from the template's UserId string in the constructor.
        /// </summary>
        private long _friendId;
        [Binding]
        public long FriendId
        {
            get => _friendId;
            set
            {
                if (Equals(_friendId, value)) return;
                _friendId = value;
                OnPropertyChanged(nameof(_friendId));
            }
        }
        private string _friendName;
        [Binding]
        public string FriendName
        {
            get => _friendName;
            set
            {
                if (Equals(_friendName, value)) return;
                _friendName = value;
                OnPropertyChanged(nameof(FriendName));
            }
        }

        /// <summary>
        /// Icons for the confirm popups: the block icon serves both block and unblock, and the
        /// response icon serves both accept and reject.
        /// </summary>
        public Sprite SpritePopupBlock { get; set; }
        public Sprite SpritePopupUnFriend { get; set; }
        public Sprite SpritePopupResponse { get; set; }

        private string _friendThumbnailUrl;
        [Binding]
        public string FriendThumbnailUrl
        {
            get => _friendThumbnailUrl;
            set
            {
                if (Equals(_friendThumbnailUrl, value)) return;
                _friendThumbnailUrl = value;
                OnPropertyChanged(nameof(FriendThumbnailUrl));
            }
        }

        private string _friendPlayingGameID;
        [Binding]
        public string FriendPlayingGameID
        {
            get => _friendPlayingGameID;
            set
            {
                if (Equals(_friendPlayingGameID, value)) return;
                _friendPlayingGameID = value;
                OnPropertyChanged(nameof(FriendPlayingGameID));
            }
        }

        private string _friendPlayingGameName;
        [Binding]
        public string FriendPlayingGameName
        {
            get => _friendPlayingGameName;
            set
            {
                if (Equals(_friendPlayingGameID, value)) return;
                _friendPlayingGameName = value;
                OnPropertyChanged(nameof(FriendPlayingGameName));
            }
        }

        private string _friendType;
        [Binding]
        public string FriendType
        {
            get => _friendType;
            set
            {
                if (Equals(_friendType, value)) return;
                _friendType = value;
                OnPropertyChanged(nameof(FriendType));
            }
        }

        private Color _statusColor;
        [Binding]
        public Color StatusColor
        {
            get => _statusColor;
            set
            {
                if(Equals(_statusColor, value)) return;
                _statusColor = value;
                OnPropertyChanged(nameof(StatusColor));
            }
        }
        /// <summary>
        /// Backed by _status, declared further down; the constructor overwrites it from the data.
        /// </summary>
        [Binding]
        public bool Status {
            get => _status;
            set
            {
                if(Equals(_status, value)) return;
                _status = value;
                OnPropertyChanged(nameof(Status));
            }
        }
        public FriendServiceClient FriendServiceClient { get; set; }
        public ProfileServiceClient ProfileServiceClient { get; set; }
        public WorldServiceClient WorldServiceClient { get; set; }
        
        public PopupManager PopupManager { get; set; }
        public WindowManager WindowManager { get; set; }
        
        private string _invitationId;
        /// <summary>
        /// Not exposed for binding; the accept and reject calls send it along with the friend id.
        /// </summary>
        public string InvitationId
        {
            get => _invitationId;
            set
            {
                if(Equals(_invitationId, value)) return;
                _invitationId = value;
                OnPropertyChanged(nameof(InvitationId));
            }
        }

        /// <summary>
        /// Starts as true, so Status reads true until the constructor sets it.
        /// </summary>
        private bool _status = true;
        #endregion
        
        

        public UIFriendItemViewModel(UserShortData friendTemplate)
        {
            // Keeps the source record in the base view model's currentDataTemplate.
            currentDataTemplate = friendTemplate;
            // Set the properties based on the data template
            FriendName = friendTemplate.NickName;
            // UserId must be a decimal integer string; otherwise long.Parse throws and the item is
            // never built.
            FriendId = long.Parse(friendTemplate.UserId);
            FriendThumbnailUrl = friendTemplate.Thumbnail;
            FriendPlayingGameID = friendTemplate.VrWorldId;
            // FriendType holds the enum member's name, so a status of pendding becomes
            // RequestReceivedUser; later handlers overwrite it in the same way.
            FriendType = GetUserType(friendTemplate.FriendStatus).ToString();
            InvitationId = friendTemplate.InvitationId;
            // Only the exact lowercase string true counts as online; TRUE, null or any other value
            // gives false. SetStatus then leaves StatusColor at its default transparent black
            // unless the value is exactly false.
            Status = friendTemplate.Status == "true";
            SetStatus(friendTemplate.Status);
        }

        /// <summary>
        /// Fire-and-forget: callers can't await it, and GetWorldName logs its own failures, so
        /// nothing surfaces here.
        /// </summary>
        public async void SetWorldName()
        {
            await GetWorldName();
        }

        /// <summary>
        /// Matching is exact and case-sensitive; any unlisted value, including null, falls through
        /// to StrangerUser.
        /// </summary>
        public UserType GetUserType(string friendStatus)
        {
            switch (friendStatus)
            {
                case "blocked":
                    return UserType.BlockedUser;
                case "FriendUser":
                    return UserType.FriendUser;
                case "REQUEST_SENT":
                    return UserType.FriendRequestUser; //this is your request
                case "pendding":
                    return UserType.RequestReceivedUser; //this is his/her request
                case "FollowingUser":
                    return UserType.FollowingUser;
                case "FollowerUser":
                    return UserType.FollowerUser;
                default:
                    return UserType.StrangerUser;
            }
        }

        /// <summary>
        /// true gives teal (80, 209, 178) and false gives dark gray (77, 81, 91); any other value
        /// leaves the current color as it is.
        /// </summary>
        private void SetStatus(string status)
        {
            switch (status)
            {
                case "true":
                    StatusColor = new Color32(80, 209, 178, 255);
                    break;
                case "false":
                {
                    StatusColor = new Color32(77, 81, 91, 255);
                    break;
                }
            }
        }

        /// <summary>
        /// Join, chat and details do no work of their own; the subscriber decides what happens.
        /// </summary>
        [Binding]
        public virtual void HandleOnClickJoin()
        {
            OnClickJoin?.Invoke(this);
        }

        [Binding]
        public virtual void HandleOnClickChat()
        {
            OnClickChat?.Invoke(this);
        }

        [Binding]
        public virtual void HandleOnClickDetails()
        {
            OnClickDetails?.Invoke(this);
        }

        //
        // ===== Start: Handle with friend request =====
        //
        
         [Binding]
        public virtual async void HandleOnClickAddFriend()
        {
            // Unlike the other relationship actions, adding a friend sends the request at once,
            // with no confirm popup.
            try
            {
                var response = await FriendServiceClient.SendInviteFriendRequest("", FriendId.ToString());
                // A null response counts as failure: the exception skips the FriendType update and
                // the event, and the catch rethrows it out of this async void method.
                if (response == null)
                {
                    throw new Exception("Failed to add friend request");
                }
                FriendType = UserType.FriendRequestUser.ToString(); //Set status when sent a request successfully.
                OnClickAddFriend?.Invoke(this);
            }
            catch (Exception e)
            {
                throw;
            }
        }
        
        [Binding]
        public virtual void HandleOnClickCancel()
        {
            OnClickCancel?.Invoke(this);
        }
        
        [Binding]
        public virtual async void HandleOnClickReject()
        {
            PopupConfig config = new PopupConfig()
            {
                Title = "Accept/reject friend request?",
                Message = "Are you sure you want to accept/reject friend request?",
                Icon = SpritePopupResponse
            };

            // The popup opens under the CenterWindow's transform. The method returns right after
            // subscribing, and the API work runs later inside the handler, once the popup reports
            // a choice.
            var popup = await PopupManager.Show<ProfileConfirmPopup>(WindowManager.GetWindow<CenterWindow>().transform, false, config);
            var confirmPopup = popup;

            // Define the handler and store the reference
            Action<bool> confirmHandler = null;

            // The variable is set to null first so the lambda can refer to itself and unsubscribe,
            // which makes it run at most once per popup.
            confirmHandler = async (isConfirm) =>
            {
                // Unsubscribe immediately after the event is triggered
                confirmPopup.OnActionConfirm -= confirmHandler;

                // Only proceed with logic if the user confirmed
                if (!isConfirm) return;

                try
                {
                    // Call the API to reject the friend request
                    var apiResponse = await FriendServiceClient.RejectFriendRequest("", FriendId.ToString(), InvitationId);
            
                    if (apiResponse == null)
                    {
                        throw new Exception("Failed to reject friend request");
                    }

                    // Update the UI/State
                    FriendType = UserType.StrangerUser.ToString();
                    // The popup is hidden only after a successful request; after a declined choice
                    // or a failure, this handler leaves it open.
                    await PopupManager.Hide<ProfileConfirmPopup>();
            
                    // Notify other listeners that this item was processed successfully
                    OnClickReject?.Invoke(this);
                }
                catch (Exception e)
                {
                    throw;
                }
            };

            // Subscribe to the event
            confirmPopup.OnActionConfirm += confirmHandler;
        }

        /// <summary>
        /// Same confirm flow as reject, but it calls AcceptFriendRequest and on success marks the
        /// row as FriendUser.
        /// </summary>
        [Binding]
        public virtual async void HandleOnClickAccept()
        {
            PopupConfig config = new PopupConfig()
            {
                Title = "Accept/reject friend request?",
                Message = "Are you sure you want to accept/reject friend request?",
                Icon = SpritePopupResponse
            };
        
            var popup = await PopupManager.Show<ProfileConfirmPopup>(WindowManager.GetWindow<CenterWindow>().transform, false, config);
            var confirmPopup = popup;

            Action<bool> confirmHandler = null;
            confirmHandler = async (isConfirm) =>
            {
                confirmPopup.OnActionConfirm -= confirmHandler;

                if (!isConfirm) return;

                try
                {
                    // Call the API to accept the friend request
                    var apiResponse = await FriendServiceClient.AcceptFriendRequest("", FriendId.ToString(), InvitationId);
            
                    if (apiResponse == null)
                    {
                        throw new Exception("Failed to accept friend request");
                    }

                    // Update the UI/State if the API call succeeds
                    FriendType = UserType.FriendUser.ToString();
                    await PopupManager.Hide<ProfileConfirmPopup>();
            
                    // Notify other listeners that friend request was accepted
                    OnClickAccept?.Invoke(this);
                }
                catch (Exception e)
                {
                    throw;
                }
            };
            
            confirmPopup.OnActionConfirm += confirmHandler;
        }
        //
        // ===== End: Handle with friend request =====
        //

        [Binding]
        public virtual async void HandleOnClickBlock()
        {
            // Block sends only the friend id; on success the row becomes BlockedUser.
            PopupConfig config = new PopupConfig()
            {
                Title =  "Block user!",
                Message = "Are you sure you want to block/unblock this user?",
                Icon = SpritePopupBlock
            };

            var popup = await PopupManager.Show<ProfileConfirmPopup>(WindowManager.GetWindow<CenterWindow>().transform, false, config);
            var confirmPopup = popup;
            Action<bool> confirmHandler = null;

            confirmHandler = async (isConfirm) =>
            {
                confirmPopup.OnActionConfirm -= confirmHandler;
                if (!isConfirm) return;

                try
                {
                    var response = await FriendServiceClient.BlockFriendRequest(FriendId.ToString());
                    if (response == null)
                    {
                        throw new Exception("Failed to bloked friend request");
                    }
                    FriendType = UserType.BlockedUser.ToString();
                    await PopupManager.Hide<ProfileConfirmPopup>();
                    OnClickBlock?.Invoke(this);
                }
                catch (Exception e)
                {
                    throw;
                }
            };
            
            confirmPopup.OnActionConfirm += confirmHandler;
        }
        
        [Binding]
        public virtual async void HandleOnClickUnBlock()
        {
            // Same popup flow, but a null unblock response is only logged and the handler returns,
            // with no exception and with the popup still shown.
            PopupConfig config = new PopupConfig()
            {
                Title =  "Unblock user!",
                Message = "Are you sure you want to block/unblock this user?",
                Icon = SpritePopupBlock
            };

            var popup = await PopupManager.Show<ProfileConfirmPopup>(WindowManager.GetWindow<CenterWindow>().transform, false, config);
            var confirmPopup = popup;
            Action<bool> confirmHandler = null;

            confirmHandler = async (isConfirm) =>
            {
                confirmPopup.OnActionConfirm -= confirmHandler;
                if (!isConfirm) return;

                try
                {
                    var response = await FriendServiceClient.UnBlockFriendRequest(FriendId.ToString());
                    if (response == null)
                    {
                        Debug.Log("Failed to Unblocked friend request");
                        return;
                    }

                    // After unblocking, the relation is queried again, so the row becomes
                    // FriendUser or StrangerUser depending on IsFriendAsync.
                    var isFriend = await ProfileServiceClient.IsFriendAsync(FriendId.ToString());
                    FriendType = isFriend
                        ? UserType.FriendUser.ToString()
                        : UserType.StrangerUser.ToString();
                    await PopupManager.Hide<ProfileConfirmPopup>();
                    OnClickUnBlock?.Invoke(this);
                }
                catch (Exception e)
                {
                    throw;
                }
            };
            
            confirmPopup.OnActionConfirm += confirmHandler;
        }

        [Binding]
        public virtual async void HandleOnClickUnFriend()
        {
            // Unfriend calls RemoveFriend and on success turns the row into StrangerUser.
            PopupConfig config = new PopupConfig()
            {
                Title = "Unfriend?",
                Message = "Are you sure you want to unfriend this user?",
                Icon = SpritePopupUnFriend
            };

            var popup = await PopupManager.Show<ProfileConfirmPopup>(WindowManager.GetWindow<CenterWindow>().transform, false, config);
            var confirmPopup = popup;
            Action<bool> confirmHandler = null;

            confirmHandler = async (isConfirm) =>
            {
                confirmPopup.OnActionConfirm -= confirmHandler;
                if (!isConfirm) return;

                try
                {
                    var response = await FriendServiceClient.RemoveFriend(FriendId.ToString());
                    if (response == null)
                    {
                        throw new Exception("Failed to accept friend request");
                    }

                    FriendType = UserType.StrangerUser.ToString();
                    await PopupManager.Hide<ProfileConfirmPopup>();
                    OnClickUnFriend?.Invoke(this);
                }
                catch (Exception e)
                {
                    throw;
                }
            };
            
            confirmPopup.OnActionConfirm += confirmHandler;
        }

        /// <summary>
        /// Get the world name for displaying the world the player is currently in.
        ///
        /// This method asynchronously calls the WorldServiceClient to fetch
        /// the world details via the world ID. It then assigns the fetched world name
        /// to the <see cref="FriendPlayingGameName"/> property.
        /// </summary>
        /// <returns>A Task representing the asynchronous operation.</returns>
        private async System.Threading.Tasks.Task GetWorldName()
        {
            // Failures, including an unset WorldServiceClient, are logged and swallowed, which
            // leaves FriendPlayingGameName unchanged.
            try
            {
                var data = await WorldServiceClient.GetWorldByID(FriendPlayingGameID);
                // A null result also leaves the name as it was.
                if (data != null)
                {
                    FriendPlayingGameName = data.Metadata.Name;
                }
            }
            catch (Exception e)
            {
              Debug.Log(e);
            }
        }
    }
}
