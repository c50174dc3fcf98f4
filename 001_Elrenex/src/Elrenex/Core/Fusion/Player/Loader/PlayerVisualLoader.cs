/*
 * Builds each player's visible avatar. Awake spawns a default model, and a networked URL, set
 * through an RPC to the state authority, drives a download on every peer. When the download
 * completes, the downloaded mesh is moved onto the default model and the downloaded object is
 * destroyed. The first completion or failure wires the animator and raises OnAvatarLoaded exactly
 * once.
 */
using Fusion;
using ReadyPlayerMe.Core;
using Elrenex.Core.Log;
using Elrenex.Core.RPM;
using Elrenex.Shared.Network.Player.Animation;
using UnityEngine;
using UnityEngine.Serialization;

namespace Elrenex.Core.Fusion.Player.Loader
{
    public class PlayerVisualLoader : NetworkBehaviour
    {
        [Networked, Capacity(64), OnChangedRender(nameof(OnAvatarURLChanged))]
        public NetworkString<_64> SyncAvatarUrl { get; set; }

        [Header("Init in runtime")]
        [SerializeField] private GameObject _defaultAvatarPrefab;
        [SerializeField] private GameObject _currentAvatar;
        [SerializeField] private AudioSource _voiceAudioSource;
        [SerializeField] private Transform _visualParent;
        [SerializeField] private NetPlayerAnimControllerBase _netPlayerAnim;
        public AvatarLoadedUnityEvent OnAvatarLoaded = new();

        private AvatarObjectLoader _avatarLoader;

        private bool _isAvatarLoaded;

        private void Awake()
        {
            // Every player starts with the default model under _visualParent; downloads only
            // transfer their mesh onto it, so this object remains the avatar.
            _defaultAvatarPrefab = Resources.Load<GameObject>("RPMDefaultModel");

            _currentAvatar = Instantiate(_defaultAvatarPrefab, _visualParent, false);
        }

        public void OnAvatarURLChanged()
        {
            // Runs on each peer when the URL replicates, and directly in Spawned for non-local
            // players, so each peer downloads the avatar itself.
            _avatarLoader.LoadAvatar(SyncAvatarUrl.ToString());
        }

        [Rpc(RpcSources.InputAuthority, RpcTargets.StateAuthority, InvokeLocal = true)]
        public void RPC_SetAvatarUrl(NetworkString<_64> avatarURL)
        {
            SyncAvatarUrl = avatarURL;
        }

        /// <summary>
        /// True on the owning client when another peer holds state authority; a peer owning both
        /// authorities is not counted here.
        /// </summary>
        private bool IsLocalPlayer => HasInputAuthority && !HasStateAuthority;


        public override void Spawned()
        {
            // The loader and its handlers must exist before OnAvatarURLChanged can run, because
            // that method calls it.
            _avatarLoader = new AvatarObjectLoader(true);
            _avatarLoader.OnCompleted += OnAvatarLoadCompleted;
            _avatarLoader.OnFailed += OnAvatarLoadedFailed;

            // The owning client asks the state authority to store its URL, and replication then
            // triggers loading on the other peers.
            if (IsLocalPlayer)
            {
                var sampleURL = "https://models.readyplayer.me/667bd3ae5fbdba96d8b57f0d.glb";
                LogHelper.LogWarning("LOCAL_USER_AVATAR_URL :  " + sampleURL);
                RPC_SetAvatarUrl(sampleURL);
            }
            else
            {
                OnAvatarURLChanged();
            }
        }

        private void OnAvatarLoadedFailed(object sender, FailureEventArgs e)
        {
            // A failure still finishes setup with the default model, so listeners get an avatar
            // either way, and _isAvatarLoaded limits this to once.
            if (!_isAvatarLoaded)
            {
                SetAnimatorController();
                OnAvatarLoaded?.Invoke(_currentAvatar);
                _isAvatarLoaded = true;
            }
        }

        public override void Despawned(NetworkRunner runner, bool hasState)
        {
            _avatarLoader.OnCompleted -= OnAvatarLoadCompleted;
        }

        private void OnAvatarLoadCompleted(object sender, CompletionEventArgs args)
        {
            var loadedAvatar = args.Avatar;
            if (_currentAvatar != null)
            {
                // The animator is set up on the downloaded model before its mesh is transferred
                // onto the default avatar.
                AvatarAnimationHelper.SetupAnimator(args.Metadata, args.Avatar);
                AvatarMeshHelper.TransferMesh(loadedAvatar, _currentAvatar);
            }
            else
            {
                LogHelper.LogError("Default model is null !");
            }

            Destroy(loadedAvatar);
            // Later URL changes only swap meshes; the animator wiring and the event run once.
            if (!_isAvatarLoaded)
            {
                SetAnimatorController();
                OnAvatarLoaded?.Invoke(_currentAvatar);
                _isAvatarLoaded = true;
            }
        }

        private void SetAnimatorController()
        {
            // Eye animation is added on every peer without state authority; voice-driven mouth
            // motion is added only on copies with neither authority, fed by _voiceAudioSource.
            if (!HasStateAuthority)
            {
             
                _currentAvatar.AddComponent<EyeAnimationHandler>();
                if (!HasInputAuthority)
                {
                    _currentAvatar.AddComponent<MouthVoiceHandler>().AudioSource = _voiceAudioSource;
                }
            }

            var animator = _currentAvatar.GetComponent<Animator>();
            _netPlayerAnim.SetAnimator(animator);
        }

        private void OnDestroy()
        {
            if (_currentAvatar != null)
            {
                Destroy(_currentAvatar);
            }
        }
    }
}
