/*
 * Drives one world tile. SetData hands the world to a WorldItemViewModel and records which world
 * the tile shows, and the view model's like, invite and use clicks come back here. Like calls
 * ToggleLikeOptimisticAsync, and invite opens a friend-invite popup. Use asks for confirmation,
 * then hides the main menu, shows a loading screen and sends the join request. It then waits for
 * ClientRunner.OnServerChanged to store the new current world and hide the loading screen.
 * OnDisable removes the subscriptions made on enable and any still held from this flow.
 */
using Cysharp.Threading.Tasks;
using Elrenex.Core.Ioc;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using TORREBEX.UI.Management;
using System;
using TORREBEX.UI.Features.MainMenu.Datas;
using RENLELOR.Features.Loading;
using RENLELOR.Features.MainMenu.Profiles;
using RENLELOR.Features.Popups;
using UnityEngine;
using VContainer;
using Elrenex.Features.Client.Runner;
using Elrenex.Features.Client;
using Elrenex._App.Features.CLIENT;
using Elrenex.Shared.DataStorage;
using Elrenex.Service.Interaction;

namespace RENLELOR.Features.MainMenu.Panels
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class WorldItemRowCellView : MonoBehaviour
    {
        [SerializeField] private GameObject _container;
        [SerializeField] private WorldItemViewModel _worldItemViewModel;

        [SerializeField] private Sprite _spriteItemHover;
        [SerializeField] private Sprite _spriteItemSelected;
        [SerializeField] private Sprite _spriteItemNormal;

        [Inject]
        private PopupManager _popupManager;
        [Inject]
        private WindowManager _windowManager;
        [Inject]
        private ScreenManager _screenManager;
        [Inject] private ClientDataStorage _clientDataStorage;
        [Inject] private JoinWorldRequester _joinWorldRequester;
        [Inject] private InteractionServiceClient _interactionServiceClient;

        /// <summary>
        /// Selection callback supplied by the grid. It is invoked with this cell and cleared on
        /// disable and on destroy.
        /// </summary>
        public WorldSelectedDelegate selected;
        public WorldItemViewModel WorldItemViewModel => _worldItemViewModel;
        public int DataIndex { get; private set; }

        /// <summary>
        /// Confirm popup and handler for a pending use request. They are kept so OnDisable can
        /// detach the handler if the tile goes away before the user answers.
        /// </summary>
        private ConfirmPopup _activeConfirmPopup;
        private Action<bool> _currentConfirmHandler;

#region Unity life cycle
        private void OnEnable()
        {
            _worldItemViewModel.OnClickUseItem += OnListenerClickUseItem;
            _worldItemViewModel.OnClickInvite += OnListenerClickInviteWorld;
            _worldItemViewModel.OnClickLike += OnListenerClickLikeItem;
            _interactionServiceClient.OnWorldStatsUpdated += OnListenerWorldStatsUpdated;
        }
        /// <summary>
        /// World shown by this tile, used by the like and invite actions. A null grid entry does
        /// not clear it.
        /// </summary>
        private Elrenex.Shared.Datas.WorldData _currentWorldData; 
#endregion
        private void OnListenerWorldStatsUpdated(Elrenex.Service.Interaction.WorldStats stats)
        {
            // Only stats for this tile's world are applied. Both the stored world data and the
            // bound like state and count are updated.
            if (_worldItemViewModel.WorldData != null && _worldItemViewModel.WorldData.WorldId == stats.Id)
            {
                _worldItemViewModel.WorldData.IsLikes = stats.IsLiked;
                _worldItemViewModel.WorldData.Likes = stats.TotalLikes;
                _worldItemViewModel.IsLikeStatus = stats.IsLiked;
                _worldItemViewModel.FavoriteCount = stats.TotalLikes.ToString();
            }
        }

        private async void OnListenerClickLikeItem(bool obj)
        {
            // Nothing happens before a world has been set.
            if (_currentWorldData == null) return;
            await _interactionServiceClient.ToggleLikeOptimisticAsync("world", _currentWorldData.WorldId);
        }

        private void OnListenerClickInviteWorld(bool obj)
        {
            ShowInviteFriendPopup();
        }

        private bool _isShowingInvitePopup = false;
        private async void ShowInviteFriendPopup()
        {
            // Blocks a second popup while the first is awaited. The flag is reset in finally, so a
            // failure also releases it. If no world has been set, building the invite body throws
            // and the error is logged.
            if (_isShowingInvitePopup) return;

            try
            {
                var inviteBody = new Elrenex.Shared.Datas.WorldInviteBody()
                {
                    WorldId = _currentWorldData.WorldId,
                    WorldName = _currentWorldData.Metadata.Name
                };
                var config = new PopupConfig()
                {
                    Title = "World",
                    Content = inviteBody,
                };
                
                _isShowingInvitePopup = true;
                
                var response = await _popupManager.Show<InviteFriendPopup>(_windowManager.GetWindow<CenterWindow>().transform, false, config);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed to show invite friend popup: " + e.Message);
            }
            finally
            {
                _isShowingInvitePopup = false;
            }
        }

        private async void OnListenerClickUseItem(bool obj)
        {
            var config = new PopupConfig()
            {
                Message = $"Are you sure go to the world {_worldItemViewModel.Name}",
            };
            _activeConfirmPopup = await _popupManager.Show<ConfirmPopup>(_windowManager.GetWindow<CenterWindow>().transform, false, config);

            // The handler detaches itself on its first call, so one popup answer is handled only
            // once. It is stored in a field so the lambda can refer to itself and so OnDisable can
            // remove it.
            _currentConfirmHandler = (isConfirm) =>
            {
                if (_activeConfirmPopup != null)
                {
                    _activeConfirmPopup.OnActionConfirm -= _currentConfirmHandler;
                }
                OnListenerActionConfirmPopup(isConfirm, _worldItemViewModel);
            };
            _activeConfirmPopup.OnActionConfirm += _currentConfirmHandler;
        }

        private Action<bool> _serverChangedHandler;

        /// <summary>
        /// On confirm, any earlier server-changed handler is removed before the new one is added,
        /// so only the latest join waits for the server switch. The confirm popup is hidden whether
        /// or not the user confirmed.
        /// </summary>
        private async void OnListenerActionConfirmPopup(bool isConfirm, WorldItemViewModel itemViewModel)
        {
            if (isConfirm)
            {
                await _screenManager.Hide<MainMenuScreen>();
                ShowLoadingScreen();
                
                _joinWorldRequester.SendJoinWorldRequest(itemViewModel.WorldData);
                if (_serverChangedHandler != null)
                    ClientRunner.OnServerChanged -= _serverChangedHandler;
                _serverChangedHandler = (isChanged) => OnListenerServerChanged(isChanged, itemViewModel);
                ClientRunner.OnServerChanged += _serverChangedHandler;
            }
            await _popupManager.Hide<ConfirmPopup>();
        }

        private async void ShowLoadingScreen()
        {
            ScreenConfig screenConfig = new ScreenConfig()
                .GetBuilder()
                .WithData("Welcome to the Loading!")
                .WithScale(new Vector3(0.0008f, 0.0008f, 0.0008f))
                .Build();
            await _screenManager.Show<LoadingScreen>(false, screenConfig);
        }
        
        /// <summary>
        /// Runs once per join. The current world is stored only when the server actually changed,
        /// but the loading screen is hidden and the handler removed in both cases.
        /// </summary>
        private async void OnListenerServerChanged(bool isChanged, WorldItemViewModel itemViewModel)
        {
            if (isChanged)
            {
                _clientDataStorage.SetCurrentWorld(itemViewModel.WorldData);
            }
            
            await _screenManager.Hide<LoadingScreen>();
            ClientRunner.OnServerChanged -= _serverChangedHandler;
            _serverChangedHandler = null;
        }
        
        /// <summary>
        /// Set the initial state of the data
        /// </summary>
        /// <param name="dataIndex">index of the data in the data source</param>
        /// <param name="gridData">the data</param>
        public void SetData(int dataIndex, WorldGridData gridData, WorldSelectedDelegate selected)
        {
            this.selected = selected;
            
            // A null entry hides the tile but keeps the previously stored world data. The index
            // and object name are still updated.
            _container.SetActive(gridData != null);

            if (gridData != null)
            {
                _currentWorldData = gridData;

                _worldItemViewModel.Init(gridData, _spriteItemSelected, _spriteItemNormal, _spriteItemHover,
                    OnViewModelSelected);
            }

            // update the index
            DataIndex = dataIndex;
            // Renames the GameObject with its index, for example "[WorldItemRowCellView] 12".
            name = $"[{nameof(WorldItemRowCellView)}] {DataIndex}";
        }

        /// <summary>
        /// Binds a world directly, without changing the container, index or selection callback, and
        /// without passing a selection handler to the view model.
        /// </summary>
        public void SetData(Elrenex.Shared.Datas.WorldData worldData)
        {
            _currentWorldData = worldData;
            _worldItemViewModel.Init(worldData, _spriteItemSelected, _spriteItemNormal, _spriteItemHover);
        }
        
        private void OnViewModelSelected(bool isSelected)
        {
            Debug.Log($"[ProfilePanel] WorldItemRowCellView DataIndex = {DataIndex}");
            if (selected != null)
                selected(this);
        }

        /// <summary>
        /// Undoes the subscriptions made on enable, plus any pending confirm handler and
        /// server-changed handler, so a disabled tile does not react to late popup answers or
        /// server switches.
        /// </summary>
        void OnDisable()
        {
            _worldItemViewModel.OnClickUseItem -= OnListenerClickUseItem;
            _worldItemViewModel.OnClickInvite -= OnListenerClickInviteWorld;
            _worldItemViewModel.OnClickLike -= OnListenerClickLikeItem;
            _interactionServiceClient.OnWorldStatsUpdated -= OnListenerWorldStatsUpdated;

            if (_activeConfirmPopup != null && _currentConfirmHandler != null)
            {
                _activeConfirmPopup.OnActionConfirm -= _currentConfirmHandler;
                _activeConfirmPopup = null;
                _currentConfirmHandler = null;
            }

            if (_serverChangedHandler != null)
            {
                ClientRunner.OnServerChanged -= _serverChangedHandler;
                _serverChangedHandler = null;
            }

            selected = null;
        }
        
        void OnDestroy()
        {
            selected = null;
        }
    }
}
