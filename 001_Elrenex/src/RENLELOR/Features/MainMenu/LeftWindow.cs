/*
 * Runs the main menu's left navigation column, which exists as two toggle lists, a full-width one
 * and a compact one, matched by index. Setup pairs the lists and builds a per-toggle action table.
 * A user toggle change is forwarded to the parent MainMenuScreen's global tab, while SelectTab
 * runs the stored action directly; the actions hide popups and the world detail window, then show
 * a panel in the centre window. The shrink button animates this rect between 256 and 68 wide with
 * DOTween and swaps the visible menu when the sequence completes. It also follows music control
 * authority from UsersRoomManager and swaps the music player and playlist panels with a toast.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DG.Tweening;
using TORREBEX.UI.Components;
using Fusion;
using Elrenex.Core.Ioc;
using RENLELOR.Features.Popups;
using Elrenex.Features.Server.Sync;
using RENLELOR.Features.MainMenu.NetworkMusicPlayer;
using RENLELOR.Features.MainMenu.Socials;
using RENLELOR.Features.MainMenu.WorldPlayListPanel;
using UnityEngine;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu
{
	[Injectable(Elrenex.Core.Ioc.Scope.CLIENT_ROOT)]
	public class LeftWindow : Window
	{
		/// <summary>
		/// Each value's integer is used as an index into both toggle lists, and HandleToggleChange
		/// maps the same indices onto MainMenuGlobalTab, so the order here must match the Inspector
		/// lists.
		/// </summary>
		public enum LeftMenuTab
		{
			Home,
			World,
			Avatar,
			Social,
			Event,
			More,
			WorldPlaylist
		}

		[SerializeField]
		private Button _btnShrink;

		[SerializeField]
		private Image _bg;

		[SerializeField]
		private Image _bgMask;

		[SerializeField]
		private GameObject _normalMenu;

		[SerializeField]
		private GameObject _smallMenu;

		private UsersRoomManager _usersRoomManager;

		/// <summary>
		/// Fraction of the expanded background width kept when shrunk; it matches the rect widths
		/// used in the animation, since 256 * 0.265625 = 68.
		/// </summary>
		private const float ShrinkWidthRatio = 0.265625f;

		/// <summary>
		/// Captured in Awake before any tween runs, so OnEnable and the expand animation can return
		/// to the authored size.
		/// </summary>
		private Vector2 _bgExpandedSizeDelta;

		private Vector2 _bgMaskExpandedSizeDelta;

		[Header("Toggle normal menu")]
		[SerializeField]
		private List<Toggle> _normalToggles;

		[Header("Toggle small menu")]
		[SerializeField]
		private List<Toggle> _smallToggles;

		private Transform _mainWindowParent;

		private bool _isLeftMenuShrink;

		/// <summary>
		/// Last authority seen, used to drop repeated events and to tell whether the local player
		/// just lost control.
		/// </summary>
		private PlayerRef _previousControlAuthority = PlayerRef.None;

		private TORREBEX.UI.Management.PanelManager PanelManager => _panelManager;

		private Dictionary<Toggle, Toggle> _togglePairs = new Dictionary<Toggle, Toggle>();

		/// <summary>
		/// Keyed by both normal and small toggles; it stays null until Setup calls
		/// InitializeToggleActions.
		/// </summary>
		private Dictionary<Toggle, Action> _toggleActions;

		/// <summary>
		/// Holds the in-flight social panel show so overlapping requests share one task instead of
		/// opening the panel twice.
		/// </summary>
		private Task<SocialPanel> _showingSocialPanelTask;

		/// <summary>
		/// SetIsOnWithoutNotify keeps onValueChanged silent, so clearing does not reach
		/// HandleToggleChange or switch the global tab.
		/// </summary>
		public void ClearAllToggles()
		{
			foreach (Toggle normalToggle in _normalToggles)
			{
				normalToggle.SetIsOnWithoutNotify(value: false);
			}
			foreach (Toggle smallToggle in _smallToggles)
			{
				smallToggle.SetIsOnWithoutNotify(value: false);
			}
		}

		/// <summary>
		/// Async void, so callers cannot await it; the bottom window's toggles are cleared before
		/// the left ones are set. An index past either list, e.g. WorldPlaylist (6) when only six
		/// toggles are assigned, returns silently.
		/// </summary>
		public async void SelectTab(LeftMenuTab tab, bool triggerAction = true)
		{
			BottomWindow bottomWindow = await _windowManager.GetWindowAsync<BottomWindow>();
			if (bottomWindow != null)
			{
				bottomWindow.ClearAllToggles();
			}
			int index = (int)tab;
			if (index < 0 || index >= _normalToggles.Count || index >= _smallToggles.Count)
			{
				return;
			}
			Toggle normalToggle = _normalToggles[index];
			Toggle smallToggle = _smallToggles[index];
			normalToggle.SetIsOnWithoutNotify(value: true);
			smallToggle.SetIsOnWithoutNotify(value: true);
			// The action is looked up by the normal toggle only and called directly, bypassing
			// HandleToggleChange; triggerAction false only updates the visuals.
			if (triggerAction && _toggleActions.TryGetValue(normalToggle, out var action) && action != null)
			{
				action();
			}
		}

		public void SelectHomeTab(bool triggerAction = true)
		{
			SelectTab(LeftMenuTab.Home, triggerAction);
		}

		public void SelectWorldTab(bool triggerAction = true)
		{
			SelectTab(LeftMenuTab.World, triggerAction);
		}

		public void SelectAvatarTab(bool triggerAction = true)
		{
			SelectTab(LeftMenuTab.Avatar, triggerAction);
		}

		public void SelectSocialTab(bool triggerAction = true)
		{
			SelectTab(LeftMenuTab.Social, triggerAction);
		}

		public void SelectEventTab(bool triggerAction = true)
		{
			SelectTab(LeftMenuTab.Event, triggerAction);
		}

		public void SelectMoreTab(bool triggerAction = true)
		{
			SelectTab(LeftMenuTab.More, triggerAction);
		}

		public void SelectWorldPlaylistTab(bool triggerAction = true)
		{
			SelectTab(LeftMenuTab.WorldPlaylist, triggerAction);
		}

		/// <summary>
		/// The normal list is checked first; null is possible because Setup lets the groups switch
		/// fully off.
		/// </summary>
		public LeftMenuTab? GetCurrentTab()
		{
			for (int num = 0; num < _normalToggles.Count; num++)
			{
				if (_normalToggles[num].isOn)
				{
					return (LeftMenuTab)num;
				}
			}
			for (int num2 = 0; num2 < _smallToggles.Count; num2++)
			{
				if (_smallToggles[num2].isOn)
				{
					return (LeftMenuTab)num2;
				}
			}
			return null;
		}

		public bool IsCurrentTab(LeftMenuTab tab)
		{
			return GetCurrentTab() == tab;
		}

		public void GoToHome()
		{
			SelectTab(LeftMenuTab.Home);
		}

		public void GoToProfile()
		{
			SelectTab(LeftMenuTab.Social);
		}

		/// <summary>
		/// _isLeftMenuShrink only flips when the animation completes, so a call made mid-animation
		/// still compares against the old state.
		/// </summary>
		public void SetMenuShrinked(bool shrink)
		{
			if (_isLeftMenuShrink != shrink)
			{
				OnClickAnimationShrinkLeftWindow();
			}
		}

		public void ToggleMenuShrink()
		{
			SetMenuShrinked(!_isLeftMenuShrink);
		}

		public bool IsMenuShrinked => _isLeftMenuShrink;

		private void Awake()
		{
			if (_bg != null)
			{
				_bgExpandedSizeDelta = _bg.rectTransform.sizeDelta;
			}
			if (_bgMask != null)
			{
				_bgMaskExpandedSizeDelta = _bgMask.rectTransform.sizeDelta;
			}
		}

		/// <summary>
		/// Seeds _previousControlAuthority with the current value so the first change event
		/// compares against it. It then snaps to the expanded layout without animation, using the
		/// same 256 width and (-890, z -70) position the expand tween targets.
		/// </summary>
		private void OnEnable()
		{
			if (_usersRoomManager == null)
			{
				_usersRoomManager = UnityEngine.Object.FindAnyObjectByType<UsersRoomManager>();
			}
			if (_usersRoomManager != null)
			{
				_usersRoomManager.OnChangeControlAuthority += OnListenerChangeControlAuthority;
				_previousControlAuthority = _usersRoomManager.ControlAuthority;
			}
			_isLeftMenuShrink = false;
			if (_normalMenu != null)
			{
				_normalMenu.SetActive(value: true);
			}
			if (_smallMenu != null)
			{
				_smallMenu.SetActive(value: false);
			}
			if (_bg != null)
			{
				_bg.rectTransform.sizeDelta = _bgExpandedSizeDelta;
			}
			if (_bgMask != null)
			{
				_bgMask.rectTransform.sizeDelta = _bgMaskExpandedSizeDelta;
			}
			RectTransform component = GetComponent<RectTransform>();
			if (component != null)
			{
				component.sizeDelta = new Vector2(256f, component.sizeDelta.y);
				component.anchoredPosition3D = new Vector3(-890f, component.anchoredPosition.y, -70f);
			}
			RegisterToggleEvents();
			RegisterButtonEvents();
		}

		/// <summary>
		/// Matches the subscription made in OnEnable, so a disabled window no longer reacts to
		/// authority changes.
		/// </summary>
		private void OnDisable()
		{
			if (_usersRoomManager != null)
			{
				_usersRoomManager.OnChangeControlAuthority -= OnListenerChangeControlAuthority;
			}
		}

		/// <summary>
		/// isHost means the local player now holds control, isPreviousHost that it held it before.
		/// The stored previous value is updated before the duplicate check, so it always tracks the
		/// latest event.
		/// </summary>
		private async void OnListenerChangeControlAuthority(PlayerRef playerRef)
		{
			if (_clientRunner._runner == null)
			{
				return;
			}
			PlayerRef localPlayer = _clientRunner._runner.LocalPlayer;
			bool isHost = localPlayer == playerRef;
			bool isPreviousHost = localPlayer == _previousControlAuthority;
			PlayerRef playerRef2 = _previousControlAuthority;
			_previousControlAuthority = playerRef;
			if (playerRef == playerRef2)
			{
				return;
			}
			// flag is true when the music player panel is open, flag2 when the playlist panel is
			// open.
			bool flag = PanelManager.GetPanel<MusicPlayerPanel>() != null;
			bool flag2 = PanelManager.GetPanel<WorldPlayListPanel.WorldPlayListPanel>() != null;
			bool flag3 = flag || flag2;
			// Stops when the open panel already fits the new role: the host with the music player
			// open, or a non-host with only the playlist open. In that case no toast is shown
			// either.
			if (flag3 && isHost == flag)
			{
				return;
			}
			// Both locals are captured by onPopupClick. panelActionTriggered makes the panel
			// switch happen at most once, either right away below or later on a toast click.
			bool wasClicked = false;
			bool panelActionTriggered = false;
			Action onPopupClick = delegate
			{
				wasClicked = true;
				if (!panelActionTriggered)
				{
					panelActionTriggered = true;
					SelectWorldPlaylistTab(triggerAction: false);
					// Not awaited inside the delegate; the toast click selects the playlist tab
					// visually without running its action, then switches panels.
					HandlePanelSwitch(isHost);
				}
			};
			// With either music panel already open the switch happens immediately, so a later
			// toast click finds panelActionTriggered set and does nothing more.
			if (flag3 && !panelActionTriggered)
			{
				panelActionTriggered = true;
				await HandlePanelSwitch(isHost);
			}
			// Neither toast appears when control moves between two other players; only an open
			// panel may still be swapped.
			if (isHost)
			{
				await _popupManager.Hide<ToastPopup>();
				// _mainWindowParent is set by Setup, which must have run before an authority
				// change arrives.
				await _popupManager.ShowWithDuration<ToastPopup>(_mainWindowParent.transform, true, new PopupConfig
				{
					Title = "You Can Now Control Music Player",
					Message = "The previous music controller has left the World. You are now the earliest active player and have been granted to control Music Player",
					Duration = 10f,
					Position = new Vector2(0f, 325f),
					OnClick = onPopupClick
				});
				return;
			}
			if (isPreviousHost)
			{
				await _popupManager.Hide<ToastPopup>();
				await _popupManager.ShowWithDuration<ToastPopup>(_mainWindowParent.transform, true, new PopupConfig
				{
					Title = "Music Control Has Been Transferred",
					Message = "The World Creator has joined the World and has automatically taken control Music Player",
					Duration = 10f,
					Position = new Vector2(0f, 325f),
					OnClick = onPopupClick
				});
			}
		}

		/// <summary>
		/// Same choice as OnchangeWorldPlaylistScreen, but the role comes from the event rather
		/// than from IsHostWorld.
		/// </summary>
		private async Task HandlePanelSwitch(bool isHost)
		{
			await _popupManager.HideAll();
			HideWorldDetailPanel();
			if (isHost)
			{
				await PanelManager.Show<MusicPlayerPanel>(_mainWindowParent, hideOthers: true);
			}
			else
			{
				await PanelManager.Show<WorldPlayListPanel.WorldPlayListPanel>(_mainWindowParent, hideOthers: true);
			}
		}

		/// <summary>
		/// allowSwitchOff lets a group have no toggle on, which makes the off branch in
		/// HandleToggleChange and a null GetCurrentTab reachable. Pairs and actions are built
		/// before listeners are registered, and each list needs at least six toggles, the small
		/// list at least as many as the normal one.
		/// </summary>
		public void Setup(MainMenuScreen mainMenuScreen)
		{
			if (_normalToggles.Count > 0 && _normalToggles[0].group != null)
			{
				_normalToggles[0].group.allowSwitchOff = true;
			}
			if (_smallToggles.Count > 0 && _smallToggles[0].group != null)
			{
				_smallToggles[0].group.allowSwitchOff = true;
			}
			InitializeTogglePairs();
			InitializeToggleActions();
			RegisterToggleEvents();
			RegisterButtonEvents();
			GetCentreWindowParent(mainMenuScreen);
		}

		/// <summary>
		/// Killing the background tweens stops them from writing to rect transforms of a destroyed
		/// object.
		/// </summary>
		private void OnDestroy()
		{
			if (_bg != null)
			{
				_bg.rectTransform.DOKill();
			}
			if (_bgMask != null)
			{
				_bgMask.rectTransform.DOKill();
			}
			_btnShrink.onClick.RemoveAllListeners();
			foreach (Toggle normalToggle in _normalToggles)
			{
				normalToggle.onValueChanged.RemoveAllListeners();
			}
			foreach (Toggle smallToggle in _smallToggles)
			{
				smallToggle.onValueChanged.RemoveAllListeners();
			}
		}

		/// <summary>
		/// Pairs toggles by position, so the two Inspector lists must be in the same order.
		/// </summary>
		private void InitializeTogglePairs()
		{
			_togglePairs = new Dictionary<Toggle, Toggle>();
			for (int i = 0; i < _normalToggles.Count; i++)
			{
				_togglePairs[_normalToggles[i]] = _smallToggles[i];
			}
		}

		/// <summary>
		/// Indices 0 to 5 are required; the collection initializer adds entries one by one, so the
		/// same toggle assigned twice throws. Index 6 is optional and added only when present.
		/// </summary>
		private void InitializeToggleActions()
		{
			_toggleActions = new Dictionary<Toggle, Action>
			{
				{
					_normalToggles[0],
					delegate
					{
						OnchangeHomeScreen(isAction: true);
					}
				},
				{
					_normalToggles[1],
					delegate
					{
						OnchangeWorldScreen(isAction: true);
					}
				},
				{
					_normalToggles[2],
					delegate
					{
						OnchangeAvatarScreen(isAction: true);
					}
				},
				{
					_normalToggles[3],
					delegate
					{
						OnchangeSocialScreen(isAction: true);
					}
				},
				{
					_normalToggles[4],
					delegate
					{
						OnchangeEventScreen(isAction: true);
					}
				},
				{
					_normalToggles[5],
					delegate
					{
						OnchangeMoreScreen(isAction: true);
					}
				},
				{
					_smallToggles[0],
					delegate
					{
						OnchangeHomeScreen(isAction: true);
					}
				},
				{
					_smallToggles[1],
					delegate
					{
						OnchangeWorldScreen(isAction: true);
					}
				},
				{
					_smallToggles[2],
					delegate
					{
						OnchangeAvatarScreen(isAction: true);
					}
				},
				{
					_smallToggles[3],
					delegate
					{
						OnchangeSocialScreen(isAction: true);
					}
				},
				{
					_smallToggles[4],
					delegate
					{
						OnchangeEventScreen(isAction: true);
					}
				},
				{
					_smallToggles[5],
					delegate
					{
						OnchangeMoreScreen(isAction: true);
					}
				}
			};
			if (_normalToggles.Count > 6 && _normalToggles[6] != null)
			{
				_toggleActions[_normalToggles[6]] = delegate
				{
					OnchangeWorldPlaylistScreen(isAction: true);
				};
			}
			if (_smallToggles.Count > 6 && _smallToggles[6] != null)
			{
				_toggleActions[_smallToggles[6]] = delegate
				{
					OnchangeWorldPlaylistScreen(isAction: true);
				};
			}
		}

		/// <summary>
		/// RemoveAllListeners before AddListener keeps a single listener per toggle even though
		/// both OnEnable and Setup call this. Before Setup the pair dictionary is empty and nothing
		/// is registered.
		/// </summary>
		private void RegisterToggleEvents()
		{
			foreach (KeyValuePair<Toggle, Toggle> togglePair in _togglePairs)
			{
				Toggle normal = togglePair.Key;
				Toggle small = togglePair.Value;
				if (normal != null)
				{
					normal.onValueChanged.RemoveAllListeners();
					normal.onValueChanged.AddListener(delegate(bool isOn)
					{
						HandleToggleChange(normal, isOn);
					});
				}
				else
				{
					Debug.LogError("[LeftWindow] Found NULL KEY in dictionary! Remove it immediately!");
					continue;
				}
				if (small != null)
				{
					small.onValueChanged.RemoveAllListeners();
					small.onValueChanged.AddListener(delegate(bool isOn)
					{
						HandleToggleChange(small, isOn);
					});
				}
			}
		}

		private void RegisterButtonEvents()
		{
			_btnShrink.onClick.AddListener(OnClickAnimationShrinkLeftWindow);
		}

		/// <summary>
		/// Forwards the change to MainMenuScreen.SelectGlobalTab instead of calling _toggleActions.
		/// The index is searched in the normal list first, then the small one.
		/// </summary>
		private void HandleToggleChange(Toggle changedToggle, bool isOn)
		{
			MainMenuScreen componentInParent = GetComponentInParent<MainMenuScreen>();
			if (componentInParent == null)
			{
				Debug.LogError("[LeftWindow] MainMenuScreen not found!");
				return;
			}
			int num = _normalToggles.IndexOf(changedToggle);
			if (num == -1)
			{
				num = _smallToggles.IndexOf(changedToggle);
			}
			if (num == -1)
			{
				return;
			}
			MainMenuScreen.MainMenuGlobalTab targetTab = num switch
			{
				0 => MainMenuScreen.MainMenuGlobalTab.Home,
				1 => MainMenuScreen.MainMenuGlobalTab.World,
				2 => MainMenuScreen.MainMenuGlobalTab.Avatar,
				3 => MainMenuScreen.MainMenuGlobalTab.Social,
				4 => MainMenuScreen.MainMenuGlobalTab.Event,
				5 => MainMenuScreen.MainMenuGlobalTab.More,
				6 => MainMenuScreen.MainMenuGlobalTab.WorldPlaylist,
				_ => MainMenuScreen.MainMenuGlobalTab.Home,
			};
			if (isOn)
			{
				componentInParent.SelectGlobalTab(targetTab);
				return;
			}
			// While another toggle in the group is still on, the off event is ignored; only
			// turning off the last one reselects this tab, so the menu cannot end up with no tab.
			ToggleGroup group = changedToggle.group;
			if (group != null && !group.AnyTogglesOn())
			{
				componentInParent.SelectGlobalTab(targetTab);
			}
		}

		/// <summary>
		/// Shrinking, for example, tweens the width from 256 to 68, then moves x from -890 to -940
		/// and z from -70 to 0, each step 0.5 s. The menu being hidden goes off at once, while the
		/// other menu appears and the state flips only in OnComplete.
		/// </summary>
		private void OnClickAnimationShrinkLeftWindow()
		{
			if (_normalMenu == null || _smallMenu == null)
			{
				return;
			}
			RectTransform component = GetComponent<RectTransform>();
			if (component == null)
			{
				return;
			}
			bool willShrink = !_isLeftMenuShrink;
			float value = (willShrink ? 68f : 256f);
			float value2 = (willShrink ? (-940f) : (-890f));
			float z = (willShrink ? 0f : (-70f));
			GameObject menuToShow = (willShrink ? _smallMenu : _normalMenu);
			GameObject obj = (willShrink ? _normalMenu : _smallMenu);
			obj.SetActive(value: false);
			Sequence sequence = DOTween.Sequence();
			sequence.Append(component.DOSizeDelta(new Vector2(value, component.sizeDelta.y), 0.5f));
			sequence.Append(component.DOAnchorPos3D(new Vector3(value2, component.anchoredPosition.y, z), 0.5f));
			sequence.SetEase(Ease.InOutCubic);
			if (_bg != null)
			{
				_bg.rectTransform.DOKill();
				float x = (willShrink ? (_bgExpandedSizeDelta.x * ShrinkWidthRatio) : _bgExpandedSizeDelta.x);
				Vector2 endValue = new Vector2(x, _bgExpandedSizeDelta.y);
				// Inserted at time 0 with a 1 s duration, so the background tween runs alongside
				// both 0.5 s steps. For example, a 400-wide background shrinks to 106.25.
				sequence.Insert(0f, _bg.rectTransform.DOSizeDelta(endValue, 1f).SetEase(Ease.InOutCubic));
			}
			if (_bgMask != null)
			{
				_bgMask.rectTransform.DOKill();
				float x2 = (willShrink ? (_bgMaskExpandedSizeDelta.x * ShrinkWidthRatio) : _bgMaskExpandedSizeDelta.x);
				Vector2 endValue2 = new Vector2(x2, _bgMaskExpandedSizeDelta.y);
				sequence.Insert(0f, _bgMask.rectTransform.DOSizeDelta(endValue2, 1f).SetEase(Ease.InOutCubic));
			}
			sequence.OnComplete(delegate
			{
				menuToShow.SetActive(value: true);
				_isLeftMenuShrink = willShrink;
			});
		}

		/// <summary>
		/// Panels shown with _mainWindowParent are parented here; a null screen leaves it null.
		/// </summary>
		private void GetCentreWindowParent(MainMenuScreen mainMenuScreen)
		{
			if (mainMenuScreen == null)
			{
				Debug.LogError("MainMenuScreen is null, cannot get CentreWindow parent!");
			}
			else
			{
				_mainWindowParent = mainMenuScreen.GetCentreWindow().transform;
			}
		}

		/// <summary>
		/// Raised after the avatar panel has been shown.
		/// </summary>
		public event Action OnAvatarToggleClicked;

		public event Action OnWorldToggleClicked;

		public event Action OnHomeToggleClicked;

		public event Action OnProfileToggleClicked;

		/// <summary>
		/// Async void, so callers continue without waiting; the window hides while the next panel
		/// is shown.
		/// </summary>
		private async void HideWorldDetailPanel()
		{
			await _windowManager.Hide<WorldDetailWindow>();
		}

		/// <summary>
		/// Home clears every popup; World and Avatar keep any LoadingPopup open.
		/// </summary>
		private async void OnchangeHomeScreen(bool isAction)
		{
			if (isAction)
			{
				await _popupManager.HideAll();
				HideWorldDetailPanel();
				await PanelManager.Show<HomePanel>(_mainWindowParent, hideOthers: true);
				this.OnHomeToggleClicked?.Invoke();
			}
		}

		private async void OnchangeWorldScreen(bool isAction)
		{
			if (isAction)
			{
				await _popupManager.HideAllExcept(typeof(LoadingPopup));
				HideWorldDetailPanel();
				await PanelManager.Show<WorldPanel>(_mainWindowParent, hideOthers: true);
				this.OnWorldToggleClicked?.Invoke();
			}
		}

		private async void OnchangeAvatarScreen(bool isAction)
		{
			if (isAction)
			{
				await _popupManager.HideAllExcept(typeof(LoadingPopup));
				HideWorldDetailPanel();
				await PanelManager.Show<RENLELOR.Features.MainMenu.Avatars.AvatarPanel>(_mainWindowParent, hideOthers: true);
				this.OnAvatarToggleClicked?.Invoke();
			}
		}

		/// <summary>
		/// Highlights the social tab only visually, then shows the panel. The result is null if the
		/// centre window cannot be found.
		/// </summary>
		public async Task<SocialPanel> OnShowSocialPanel(bool openLocalProfileWhenReady = true)
		{
			GetComponentInParent<MainMenuScreen>().SelectSocialTabVisualOnly();
			return await OnchangeSocialScreen(true, openLocalProfileWhenReady);
		}

		/// <summary>
		/// When a show is already running, its task is returned and this call's
		/// openLocalProfileWhenReady is ignored.
		/// </summary>
		private Task<SocialPanel> OnchangeSocialScreen(bool isAction, bool openLocalProfileWhenReady = true)
		{
			if (!isAction)
			{
				return Task.FromResult<SocialPanel>(null);
			}
			if (_showingSocialPanelTask != null && !_showingSocialPanelTask.IsCompleted)
			{
				return _showingSocialPanelTask;
			}
			_showingSocialPanelTask = ShowSocialScreenInternal(openLocalProfileWhenReady);
			return _showingSocialPanelTask;
		}

		/// <summary>
		/// Looks up the centre window from the parent screen again instead of using
		/// _mainWindowParent. OnProfileToggleClicked fires before the panel is shown.
		/// </summary>
		private async Task<SocialPanel> ShowSocialScreenInternal(bool openLocalProfileWhenReady = true)
		{
			await _popupManager.HideAll();
			HideWorldDetailPanel();
			CenterWindow centreWindow = GetComponentInParent<MainMenuScreen>().GetCentreWindow();
			if (centreWindow == null)
			{
				Debug.LogError("Centre window at MainMenu is not found!");
				return null;
			}
			OnProfileToggleClicked?.Invoke();
			SocialPanel socialPanel = await PanelManager.Show<SocialPanel>(centreWindow.transform, false, true, hideOthers: true);
			if (openLocalProfileWhenReady)
			{
				socialPanel.ProfilePanelController.OpenProfile();
			}
			return socialPanel;
		}

		private async void OnchangeEventScreen(bool isAction)
		{
			if (isAction)
			{
				await _popupManager.HideAll();
				HideWorldDetailPanel();
				await PanelManager.Show<EventPanel>(_mainWindowParent, hideOthers: true);
			}
		}

		private async void OnchangeMoreScreen(bool isAction)
		{
			if (isAction)
			{
				await _popupManager.HideAll();
				HideWorldDetailPanel();
				await PanelManager.Show<MorePanel>(_mainWindowParent, hideOthers: true);
			}
		}

		/// <summary>
		/// Returns false without a runner or a valid network object, so offline the playlist panel
		/// is shown rather than the music player.
		/// </summary>
		private bool IsHostWorld()
		{
			if (_clientRunner._runner == null)
			{
				return false;
			}
			if (_usersRoomManager == null || _usersRoomManager.Object == null || !_usersRoomManager.Object.IsValid)
			{
				return false;
			}
			return _clientRunner._runner.LocalPlayer == _usersRoomManager.ControlAuthority;
		}

		private async void OnchangeWorldPlaylistScreen(bool isAction)
		{
			if (isAction)
			{
				await _popupManager.HideAll();
				HideWorldDetailPanel();
				if (IsHostWorld())
				{
					await PanelManager.Show<MusicPlayerPanel>(_mainWindowParent, hideOthers: true);
				}
				else
				{
					await PanelManager.Show<WorldPlayListPanel.WorldPlayListPanel>(_mainWindowParent, hideOthers: true);
				}
			}
		}

		/// <summary>
		/// Goes through MainMenuScreen rather than SelectTab; if there is no parent screen, the
		/// null-conditional makes this do nothing.
		/// </summary>
		public async void ResetAllToHomeScreen()
		{
			GetComponentInParent<MainMenuScreen>()?.SelectGlobalTab(MainMenuScreen.MainMenuGlobalTab.Home);
		}
	}
}
