/*
 * Keeps the client's session state: access token, profile, local player, the loaded and loading
 * world, and the current avatar. Static events tell listeners when a token is stored and when a
 * profile is set. While enabled it listens to WebSocket messages and treats each one as an
 * avatar-change notice. For the player's own user, it fetches the new avatar and assigns
 * CurrentAvatar, which raises OnCurrentAvatarChanged. Setting a profile also loads or resets the
 * user's settings and saves the user id.
 */
using System;
using Elrenex._App.Shared.Datas.ProfileAPI;
using Elrenex.Core.Log;
using Elrenex.Core.Settings;
using Elrenex.Core.SocketIO.Data;
using Elrenex.Service.Avatar.Types;
using Elrenex.Shared.Datas;
using Elrenex.Shared.Network.Player;
using Newtonsoft.Json;
using Elrenex.Core.Ioc;
using Elrenex.Features.Client.Runner;
using Elrenex.Shared.WebSocket;
using UnityEngine;
using VContainer;

namespace Elrenex.Shared.DataStorage
{
    public class ClientDataStorage : MonoBehaviour
    {
        /// <summary>
        /// Static, so listeners can subscribe without a reference to this component; raised by
        /// SetUserAccessToken.
        /// </summary>
        public static event Action OnPlayerLoggedIn;

        public static event Action<ProfileData> OnSetProfile;
        
        /// <summary>
        /// A plain delegate field rather than an event, so any holder can also replace or invoke
        /// it.
        /// </summary>
        public Action OnCurrentAvatarChanged;
        public bool IsInUserHome;
        [HeaderAttribute("Init in runtime")]
        [SerializeField]
        private KccComponentBridge localNetPlayerComponentBridge;
        private NetworkPlayerController localNetPlayer;
        [SerializeField]
        private ProfileData _playerProfileData;
        [SerializeField]
        private string _userAccessToken;

        private string _currentWorldId;
        private string _worldIdLoading;
        private WorldData _currentWorld;
        
        #region ==================== InjectFieldFunction ====================

        [Inject]
        private WebSocketManager _webSocketManager;
        
        [Inject]
        private Core.ElrenexApiSdk.ElrenexApi _elrenexApi;
        
        [Inject]
        [SerializeField]
        private GlobalSettingsManager _globalSettingsManager;
        #endregion
        
        #region ==================== GetPublicField ====================

        public NetworkPlayerController LocalNetPlayer => localNetPlayer;
        public ProfileData PlayerProfile => _playerProfileData;
        /// <summary>
        /// The setter reads value.id, so assigning null throws. An avatar with the same id as the
        /// current one is ignored and raises nothing. If there is no current avatar and the new one
        /// has a null id, both sides are null and the assignment is skipped too.
        /// </summary>
        public AvatarVersionsResponse CurrentAvatar
        {
            get => _currentAvatar;
            set
            {
                if (_currentAvatar?.id == value.id) return;
                _currentAvatar = value;
                SetCurrentAvatar();
            }
        }
        
        /// <summary>
        /// Prefers the WorldId of the current WorldData and falls back to the stored id only when
        /// there is no world or its id is empty. The setter writes only that fallback. Each read
        /// with no current world logs a warning.
        /// </summary>
        public string CurrentWorldId
        {
            get => string.IsNullOrEmpty(GetCurrentWorld()?.WorldId) ? _currentWorldId : GetCurrentWorld().WorldId;
            set => _currentWorldId = value;
        }
        
        #endregion

        /// <summary>
        /// Null is stored like any other value and only logs a warning.
        /// </summary>
        public void SetWorldIdLoading(string worldIdLoading)
        {
            _worldIdLoading = worldIdLoading;
            if (worldIdLoading == null)
            {
                Debug.LogWarning($"{nameof(worldIdLoading)} set to null!");
                return;
            }
            Debug.Log($"{nameof(worldIdLoading)} set to {worldIdLoading}");
        }
        
        /// <summary>
        /// Logs an error on null but still returns it, so callers must handle null.
        /// </summary>
        public string GetWorldIdLoading()
        {
            if (_worldIdLoading == null)
            {
                Debug.LogError("Id world loading is null!");
            }
            return _worldIdLoading;
        }

        /// <summary>
        /// Null clears the current world; CurrentWorldId then falls back to its stored id.
        /// </summary>
        public void SetCurrentWorld(WorldData world)
        {
            _currentWorld = world;
            if (world == null)
            {
                Debug.LogWarning("currentWorld set to null!");
                return;
            }
            Debug.Log($"currentWorld set to {world.WorldId}");
        }
        
        public WorldData GetCurrentWorld()
        {
            if (_currentWorld == null)
            {
                Debug.LogWarning("Current world is null!");
            }

            return _currentWorld;
        }

        [ContextMenu("TestGetCurrentWorld")]
        public void TestGetCurrentWorld()
        {
            Debug.Log($"[worldData] currentWorld = {_currentWorld.WorldId}");
        }
        
        #region ==================== UNITY_FUNCTION ====================

        /// <summary>
        /// The WebSocket manager must already be injected when the component is enabled, because
        /// this dereferences it.
        /// </summary>
        private void OnEnable()
        {
            _webSocketManager.OnMessageReceived += OnWebSocketMessageReceived;
        }

        private void OnDisable()
        {
            _webSocketManager.OnMessageReceived -= OnWebSocketMessageReceived;
        }

        #endregion
        

        public string UserAccessToken => _userAccessToken;

        /// <summary>
        /// Stores the token before raising OnPlayerLoggedIn, so listeners can read UserAccessToken
        /// during the event.
        /// </summary>
        public void SetUserAccessToken(string userAccessToken, string refreshToken = "")
        {
            _userAccessToken = userAccessToken;
            OnPlayerLoggedIn?.Invoke();
        }

        public void SetLocalPlayer(NetworkPlayerController localNetPlayer)
        {
            this.localNetPlayer = localNetPlayer;
        }

        /// <summary>
        /// The profile must not be null, since its NickName and UserId are read right away.
        /// Settings are loaded or reset before the essential settings are saved, and OnSetProfile
        /// fires last with everything in place.
        /// </summary>
        public void SetProfile(ProfileData playerProfileData)
        {
            _playerProfileData = playerProfileData;
            
            PlayerPrefs.SetString("nickName" , _playerProfileData.NickName);
            
            LoadSettings();
            SaveEssentialSettings();
            OnSetProfile?.Invoke(_playerProfileData);
        }

        private void SetCurrentAvatar()
        {
            OnCurrentAvatarChanged?.Invoke();
        }
        
        private AvatarVersionsResponse _currentAvatar;

        /// <summary>
        /// Empty messages and messages that deserialize to null are skipped. Before a profile is
        /// set, notices for any user are accepted; after that, only ones whose UserId equals the
        /// profile's. A fetched avatar that is null or has an empty id is dropped.
        /// </summary>
        private async void OnWebSocketMessageReceived(string message)
        {
            if (string.IsNullOrEmpty(message)) return;
            
            var receivedData = JsonConvert.DeserializeObject<AvatarSocketChangedNotification>(message);
            if (receivedData == null) return;
            
            if(_playerProfileData != null && !_playerProfileData.UserId.Equals(receivedData.UserId))return;

            var updatedAvatar = await _elrenexApi.AvatarServiceClient.GetAvatarDetailAsync(receivedData.AvatarId);
            if (updatedAvatar == null || string.IsNullOrEmpty(updatedAvatar.id)) return;
            CurrentAvatar = updatedAvatar;
        }
        
        /// <summary>
        /// An empty user id skips both the settings save and the PlayerPrefs entry.
        /// </summary>
        private void SaveEssentialSettings()
        {
            var userId = _playerProfileData.UserId;

            if (!string.IsNullOrEmpty(userId))
            {
                _globalSettingsManager.SaveEssentialSettings(userId);
                PlayerPrefs.SetString("userId", userId);
                Debug.LogWarning($"[{nameof(ClientDataStorage)}] SaveEssentialSettings from : {userId}");
            }
        }
        
        /// <summary>
        /// When UserSettingsIO.CheckNewUserId returns true, the settings are reset to defaults and
        /// nothing is loaded for that user id.
        /// </summary>
        private void LoadSettings()
        {
            if (UserSettingsIO.CheckNewUserId(_playerProfileData.UserId))
            {
                LoadDefaultSettings();
                return;
            }
            
            // Load global settings by user ID
            if (!string.IsNullOrEmpty(_playerProfileData.UserId))
            {
                _globalSettingsManager.LoadSettings(_playerProfileData.UserId);
                Debug.LogWarning($"[{nameof(ClientDataStorage)}] LoadEssentialSettings from : {_playerProfileData.UserId}");
            }
        }
        
        private void LoadDefaultSettings()
        {
            _globalSettingsManager.ResetToDefault();
        }
    }
}
