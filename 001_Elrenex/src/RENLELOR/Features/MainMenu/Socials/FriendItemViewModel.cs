/*
 * A bindable row for one entry in a social list, filled from a FriendGridData by Init. Init
 * classifies the data with GetUserType and stores the result in FriendType, which picks the main
 * action button's label. It also builds a drop list of toggles whose handlers report a
 * FriendActionType through OnActionTriggered, so the owner carries out the request. Selection
 * flows both ways: clicks flip IsSelected and raise Selected, while the grid data's
 * selectedChanged event pushes its state back in. Each change to a bound property raises
 * PropertyChanged so UnityWeld refreshes the view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Fusion;
using Gilzoide.UpdateManager;
using Elrenex._App.Features.CLIENT.Render;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Core.Ioc;
using Elrenex.Core.Settings;
using Elrenex.Core.Settings.Sound;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;
using VContainer;
using Elrenex.Service.Profile;
using Elrenex._App.Features.CLIENT.RENLELOR_Navigation_4.Scripts.UI.Example;
using Elrenex.Service.Worlds;
using TORREBEX.UI;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using TMPro;
using Button = UnityEngine.UI.Button;
using TORREBEX.UI.Features.Common;

namespace RENLELOR.Features.MainMenu.Socials
{
	[Injectable(Scope.CLIENT_ROOT)]
	[Binding]
	public class FriendItemViewModel : MonoBehaviour, INotifyPropertyChanged
	{
		public string WorldIdOnlineFriend;
		[SerializeField] private UnityEngine.UI.Toggle _togglePrefab;
		[SerializeField] private Transform _toggleContainer;
		private WorldPresence _worldPresence;

		
		private Dictionary<UserType, List<(string name, Action<bool> action)>> _toggleActions;
		/// <summary>
		/// Actions for the current relation state, rebuilt by InitializeToggleActions; each entry
		/// pairs a toggle label with its handler.
		/// </summary>
		private List<(string name, Action<bool> action)> _currentActions;

		[Inject]
		private RenderSoundController _renderSoundController;
		private FriendGridData _gridData;

		public Sprite SpritePopupBlock { get; set; }
		public Sprite SpritePopupUnFriend { get; set; }
		public Sprite SpritePopupResponse { get; set; }
		public FriendServiceClient FriendServiceClient { get; set; }
		public ProfileServiceClient ProfileServiceClient { get; set; }
		public PopupManager PopupManager { get; set; }
		public WindowManager WindowManager { get; set; }
		public WorldServiceClient WorldServiceClient { get; set; }
		public event Action<bool> Selected;
		public event Action<bool> OnClickUseItem;
		/// <summary>
		/// Every action handler below calls this with the item and the chosen action; the item
		/// itself sends no request.
		/// </summary>
		public Action<FriendItemViewModel, FriendActionType> OnActionTriggered { get; set; }

		private bool _isOperatingStatus;
		private Color OnlineStatusColor = new Color32( 80, 209, 178, 255);

		private Color OfflineStatusColor = new Color32(  77,  81,  91, 255);
		/// <summary>
		/// Picks the online or offline status colour and writes it to OperatingStatus, which raises
		/// its own change notification before this property's.
		/// </summary>
		[Binding]
		public bool IsOperatingStatus
		{
			get => _isOperatingStatus;
			set
			{
				if (value)
				{
					OperatingStatus = OnlineStatusColor;
				}
				else
				{
					OperatingStatus = OfflineStatusColor;
				}

				OnPropertyChanged();
			}
		}


		private Color32 _operatingStatus;

		[Binding]
		public Color OperatingStatus
		{
			get => _operatingStatus;
			set
			{
				_operatingStatus = value;
				OnPropertyChanged();
			}
		}

		private long _friendId;

		[Binding]
		public long FriendId
		{
			get => _friendId;
			set
			{
				// Unchanged ids raise no notification, whereas Name and ThumbnailUrl below notify
				// on every set.
				if (Equals(_friendId, value)) return;
				_friendId = value;
				OnPropertyChanged();
			}
		}

		private string _name;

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

		private string _thumbnailUrl;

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

		private bool _isSelected;

		[Binding]
		public bool IsSelected
		{
			get => _isSelected;
			set
			{
				_isSelected = value;
				// Changing selection resets the sprite to the selected or normal one, replacing
				// any hover sprite.
				SelectionSprite = _isSelected ? _spriteItemSelected : _spriteItemNormal;
				OnPropertyChanged();
			}
		}

		private Sprite _spriteItemSelected;
		private Sprite _spriteItemNormal;
		private Sprite _spriteItemHover;

		private Sprite _spriteSelected;

		[Binding]
		public Sprite SelectionSprite
		{
			get => _spriteSelected;
			set
			{
				// Equal sprites are skipped, so repeated hover or exit events do not notify again.
				if (Equals(_spriteSelected, value)) return;
				_spriteSelected = value;
				OnPropertyChanged();
			}
		}

		private string _friendType;

		[Binding]
		public string FriendType
		{
			get => _friendType;
			set
			{
				_friendType = value;
				OnPropertyChanged();

				// Each set recomputes the action button, so the value must be a UserType name;
				// Enum.Parse throws for anything else.
				UpdateActionButtons();
			}
		}
		private string _invitationId;

		public string InvitationId
		{
			get => _invitationId;
			set
			{
				if (Equals(_invitationId, value)) return;
				_invitationId = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Builds the drop-list actions from the relation state, tested in this order. Blocked
		/// either way gives UnBlock and Details. Friend gives Details, with Join first when the
		/// friend is online and has a world. A sent request gives Details and Unfollow. A received
		/// or pending request gives Accept and Reject. Anything else, including no grid data at
		/// all, gives Details and Follow. The toggles are then rebuilt.
		/// </summary>
		private void InitializeToggleActions()
		{
			_currentActions = new List<(string name, Action<bool> action)>();
			var friendStatus = _gridData?.RelationStatus;
			bool isOnline = _gridData?.Online ?? false;
			// A world counts only when presence exists and has a non-empty WorldId.
			bool hasWorld = _worldPresence != null && !string.IsNullOrEmpty(_worldPresence.WorldId);
			
			if (friendStatus != null && (friendStatus.IsBlocked || friendStatus.IsBlockedBy))
			{
				_currentActions.Add(("UnBlock", isOn => { if (isOn) UnblockUser(); }));
				_currentActions.Add(("Details", isOn => { if (isOn) ViewDetailUser(); }));
				
			}else if (friendStatus != null && friendStatus.IsFriend)
			{
				if (isOnline && hasWorld)
				{
					_currentActions.Add(("Join", isOn => { if (isOn) JoinToWorld(); }));
				}

				_currentActions.Add(("Details", isOn => { if (isOn) ViewDetailUser(); }));
				
			}else if (friendStatus != null && !string.IsNullOrEmpty(friendStatus.RequestStatus) && friendStatus.RequestStatus.Equals("sent", StringComparison.OrdinalIgnoreCase))
			{
				
				_currentActions.Add(("Details", isOn => { if (isOn) ViewDetailUser(); }));
				
				_currentActions.Add(("Unfollow", isOn => { if (isOn) UnfollowUser(); }));
			}else if (friendStatus != null && !string.IsNullOrEmpty(friendStatus.RequestStatus) && friendStatus.RequestStatus.Equals("received", StringComparison.OrdinalIgnoreCase) 
			          || !string.IsNullOrEmpty(_gridData?.RequestStatus) && _gridData.RequestStatus.Equals("pending", StringComparison.OrdinalIgnoreCase))
			{
				// && binds tighter than ||, so this branch is taken when the relation says
				// received, or when the grid data's own RequestStatus is pending even with no
				// relation status.
				_currentActions.Add(("Accept", isOn => { if (isOn) AcceptFriendRequest(); }));
				_currentActions.Add(("Reject", isOn => { if (isOn) RejectFriendRequest(); }));
                
			}else
			{
				_currentActions.Add(("Details", isOn => { if (isOn) ViewDetailUser(); }));
				_currentActions.Add(("Follow", isOn => { if (isOn) FollowUser(); }));
			}
			
			SetupDropListButton();
		}

		/// <summary>
		/// Replaces the container's children with one toggle per current action, labelled with the
		/// action name. Unity's Destroy takes effect at the end of the frame, so the old children
		/// still exist while the new ones are added.
		/// </summary>
		private void SetupDropListButton()
		{
			foreach (Transform child in _toggleContainer)
			{
				Destroy(child.gameObject);
			}

			// With no actions, the container is left empty.
			if (_currentActions == null || _currentActions.Count == 0)
				return;
			
			foreach (var (name, action) in _currentActions)
			{
				var toggleObj = Instantiate(_togglePrefab, _toggleContainer);
				toggleObj.gameObject.SetActive(true);
				
				var label = toggleObj.GetComponentInChildren<TextMeshProUGUI>();
				if (label != null)
				{
					label.text = name;
				}

				// Clears any runtime listeners on the new instance before adding this action's
				// handler.
				toggleObj.onValueChanged.RemoveAllListeners();
				toggleObj.onValueChanged.AddListener(isOn =>
				{
					if (isOn)
					{
						action(isOn);
						// Turning the toggle back off without firing the event lets it behave like
						// a button: each click runs the action once, and the next click turns it
						// on again.
						toggleObj.SetIsOnWithoutNotify(false);
					}
				});
			}
		}

		private void FollowUser()
		{
			OnActionTriggered?.Invoke(this, FriendActionType.Follow);
		}

		private void UnfollowUser()
		{
			OnActionTriggered?.Invoke(this, FriendActionType.Unfollow);
		}

		private void SendFriendRequest()
		{
			OnActionTriggered?.Invoke(this, FriendActionType.AddFriend);
		}

		private void AcceptFriendRequest()
		{
			OnActionTriggered?.Invoke(this, FriendActionType.Accept);
		}

		private void RejectFriendRequest()
		{
			OnActionTriggered?.Invoke(this, FriendActionType.Reject);
		}

		private void CancelFriendRequest()
		{
			OnActionTriggered?.Invoke(this, FriendActionType.Cancel);
		}

		private void UnfriendUser()
		{
			OnActionTriggered?.Invoke(this, FriendActionType.UnFriend);
		}

		private void BlockUser()
		{
			OnActionTriggered?.Invoke(this, FriendActionType.Block);
		}

		private void UnblockUser()
		{
			OnActionTriggered?.Invoke(this, FriendActionType.UnBlock);
		}

		private void ViewDetailUser()
		{
			OnActionTriggered?.Invoke(this, FriendActionType.Details);
		}

		private void JoinToWorld()
		{
			OnActionTriggered?.Invoke(this, FriendActionType.Join);
		}
		
		private string _actionButtonText;
		[Binding]
		public string ActionButtonText {
			get => _actionButtonText;
			private set => SetField(ref _actionButtonText, value);
		}
        
		private bool _isActionButtonVisible;
		[Binding]
		public bool IsActionButtonVisible {
			get => _isActionButtonVisible;
			private set => SetField(ref _isActionButtonVisible, value);
		}
		
		
		/// <summary>
		/// Can be called again on a reused item, because it first unsubscribes from the previous
		/// data's selectedChanged before binding the new data.
		/// </summary>
		public void Init(FriendGridData gridData,
			Sprite spriteItemSelected,
			Sprite spriteItemNormal,
			Sprite spriteItemHover,
			Action<bool> onSelected = null)
		{
			if (_gridData != null)
			{
				_gridData.selectedChanged -= SelectedChanged;
			}

			_gridData = gridData;
			// UserId must be a decimal integer string; long.Parse throws on null, empty or
			// non-numeric input.
			FriendId = long.Parse(gridData.UserId);			
			Name = gridData.NickName;
			// Setting FriendType also refreshes the action button's text and visibility.
			FriendType = GetUserType(gridData).ToString();
			_worldPresence = gridData.WorldPresence;
			InvitationId = gridData.InvitationId;
			IsOperatingStatus = gridData.Online;
			// The sprites are stored before IsSelected is set below, because that setter picks
			// SelectionSprite from them.
			_spriteItemSelected = spriteItemSelected;
			_spriteItemNormal = spriteItemNormal;
			_spriteItemHover = spriteItemHover;
			// The size query is appended as is; for example, a thumbnail x becomes x?size=300.
			ThumbnailUrl = gridData.Thumbnail + "?size=300";
			IsSelected = gridData.Selected;

			// Subscribed after IsSelected is set, so only later changes in the data flow into this
			// item.
			_gridData.selectedChanged += SelectedChanged;

			if (onSelected != null)
			{
				// Assignment replaces any earlier Selected handlers, while passing null keeps
				// those already attached.
				Selected = onSelected;
			}

			// Runs last so the drop list sees the new grid data and world presence.
			InitializeToggleActions();
		}



		/// <summary>
		/// Classifies a profile by precedence: blocked in either direction, then a pending request
		/// on the profile (received), then a request the relation marks as sent, then friend,
		/// following and follower. A null profile or no matching flag gives StrangerUser. For
		/// example, a friend whose profile RequestStatus is pending returns RequestReceivedUser,
		/// because that test comes first.
		/// </summary>
		public UserType GetUserType(ProfileData profileData)
		{
			if (profileData == null) return UserType.StrangerUser;		

			var relationStatus = profileData.RelationStatus;
			if (relationStatus != null)
			{
				if (relationStatus.IsBlocked|| relationStatus.IsBlockedBy )
				{
					return UserType.BlockedUser;
				}
				
			}
			
			if (!string.IsNullOrEmpty(profileData.RequestStatus) && profileData.RequestStatus.Equals("pending", StringComparison.OrdinalIgnoreCase))
			{
				return UserType.RequestReceivedUser;
			}
			
			if (relationStatus != null && !string.IsNullOrEmpty(relationStatus.RequestStatus) 
			                           && relationStatus.RequestStatus.Equals("sent", StringComparison.OrdinalIgnoreCase))
			{
				
				return UserType.FriendRequestUser;
			}
			
			if (relationStatus != null && relationStatus.IsFriend )
			{
				return UserType.FriendUser;
			}

			if (relationStatus != null &&  relationStatus.IsFollowing)
			{
				return UserType.FollowingUser;
			}

			if (relationStatus != null && relationStatus.IsFollowedBy)
			{
				return UserType.FollowerUser;
			}
			return UserType.StrangerUser;
		}

		/// <summary>
		/// Handler for the grid data's selectedChanged; it mirrors the value but does not raise
		/// Selected or play a sound.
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

		/// <summary>
		/// Flips selection, plays the selection sound and reports the new state through Selected;
		/// the grid data is not updated here.
		/// </summary>
		[Binding]
		public void OnSelected()
		{
			IsSelected = !IsSelected;
			_renderSoundController.PlaySoundUI(UISoundType.SelectionItem);
			Selected?.Invoke(IsSelected);
		}

		[Binding]
		public void OnPointerHover()
		{
			// A selected item keeps its selected sprite; hover and exit change the sprite only for
			// an unselected item.
			if (IsSelected)
				return;
			
			_renderSoundController.PlaySoundUI(UISoundType.HoverIemItem);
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
		/// Maps the current FriendType to one action: FriendUser unfriends, FollowingUser
		/// unfollows, both request types open details, BlockedUser unblocks, StrangerUser sends a
		/// friend request and JoinUser joins. FollowerUser and any other value trigger nothing.
		/// </summary>
		[Binding]
		public void OnActionButtonClick()
		{
			switch (Enum.Parse<UserType>(FriendType))
			{
				case UserType.FriendUser:
					UnfriendUser();
					break;
				case UserType.FollowingUser:
					UnfollowUser();
					break;
				case UserType.FriendRequestUser:
					ViewDetailUser();
					break;
				case UserType.RequestReceivedUser:
					ViewDetailUser();
					break;
				case UserType.BlockedUser:
					UnblockUser();
					break;
				case UserType.StrangerUser:
					SendFriendRequest();
					break;
				case UserType.FollowerUser:
					break;
				case UserType.JoinUser:
					JoinToWorld();
					break;
					
				default:
					break;
			}
		}

		/// <summary>
		/// Shows the button and sets its label for each listed type; only a type outside these
		/// cases hides it. Both request types show Profile, which matches the details action on
		/// click.
		/// </summary>
		private void UpdateActionButtons()
		{
			var type = Enum.Parse<UserType>(FriendType);
			IsActionButtonVisible = true;
			switch (type)
			{
				case UserType.BlockedUser:
					ActionButtonText = "UnBlock";
					break;
				case UserType.FriendUser:
					ActionButtonText = "UnFriend";
					break;
				case UserType.FollowingUser:
					ActionButtonText = "Unfollow";
					break;
				case UserType.FollowerUser:
					ActionButtonText = "Unfollow";
					break;
				case UserType.FriendRequestUser:
					ActionButtonText = "Profile";
					break;
				case UserType.RequestReceivedUser:
					ActionButtonText = "Profile";
					break;
				case UserType.StrangerUser:
					ActionButtonText = "AddFriend";
					break;
				case UserType.JoinUser:
					ActionButtonText = "Join";
					break;
				default:
					IsActionButtonVisible = false;
					break;
			}
		}

		/// <summary>
		/// Detaches from the grid data and drops the Selected handlers but keeps the data
		/// reference; re-enabling does not subscribe again until Init runs.
		/// </summary>
		private void OnDisable()
		{
			if (_gridData != null)
			{
				_gridData.selectedChanged -= SelectedChanged;
			}

			Selected = null;
		}

		/// <summary>
		/// Unlike OnDisable, this also clears the grid data reference.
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

		#region Property Change Notification

		/// <summary>
		/// Provides base implementation of property change notification
		/// based on .NET's INotifyPropertyChanged interface.
		/// 
		/// Combined with UnityWeld's binding system, this allows
		/// automatic updates of Unity UI fields
		/// whenever the properties are changed at runtime.
		/// 
		/// http://msdn.microsoft.com/en-us/library/system.componentmodel.inotifypropertychanged.aspx
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Set the backing field for a property, firing PropertyChanged event if needed
		/// </summary>
		/// <remarks>
		/// Uses EqualityComparer to compare field and value.
		/// When the values are not equal, the field is set to
		/// value the PropertyChanged event is fired.
		/// </remarks>
		/// <returns>True if PropertyChanged fired.</returns>
		protected bool SetField<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			// Equal values return false without notifying; ActionButtonText and
			// IsActionButtonVisible rely on this to skip redundant updates.
			if (System.Collections.Generic.EqualityComparer<T>.Default.Equals(field, value)) return false;
			field = value;
			OnPropertyChanged(propertyName);
			return true;
		}
        
		#endregion
	}
}
