/*
 * Drives a networked bot player. The peer with input authority registers this component with the
 * shared bot communicator in Spawned. Move and teleport requests go by RPC to the state authority,
 * which stores a target position and speed in networked properties. Each tick, FixedUpdateNetwork
 * reads them and either snaps the character controller to the target or steers it there. Speak
 * downloads an audio file and plays it through the voice recorder, and ChangeAvatar passes a model
 * URL to the visual loader.
 */
using System.Runtime.CompilerServices;
using Cysharp.Threading.Tasks;
using Fusion;
using Fusion.Addons.KCC;
using Elrenex.Core.Common.Utils;
using Elrenex.Core.Download;
using Elrenex.Core.Download.Caching;
using Elrenex.Core.Download.Request;
using Elrenex.Core.Foundation;
using Elrenex.Core.Fusion.Player.Loader;
using Elrenex.Core.Ioc;
using Elrenex.Core.JobManager;
using Elrenex.Core.Log;
using Elrenex.Shared.Utils;
using Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.Scripts;
using UnityEngine;
using UnityEngine.Scripting;
using VContainer;

namespace Elrenex.Core.Player
{
    [Injectable(Scope.ROOT)]
    public class BOTCommander : NetworkBehaviour
    {
        [Inject] IDownloadManager downloadManager;
        [SerializeField] KCC _kcc;
        [SerializeField] PlayerVisualLoader _playerVisualLoader;
        [SerializeField] EnvironmentProcessor _environmentProcessor;

        private BotServerCommunicator _botServerCommunicator => SingletonMonoBehaviour<BotServerCommunicator>.Instance;

        [Networked] public Vector3 TargetPosition { get; set; }

        [Networked] public float MoveSpeed { get; set; }

        public override void Spawned()
        {
            if (HasInputAuthority)
            {
                _botServerCommunicator.SetBotCommander(this);
            }
        }

        [ContextMenu("TestMove")]
        public void TestMove()
        {
            RPC_MoveToPosition(Vector3.back * 10, 1);
        }

        [ContextMenu("Teleport")]
        public void TestTeleport()
        {
            RPC_SetTargetPosition(Vector3.left * 10);
        }

        [ContextMenu("TestChangeAvatar")]
        public void TestChangeAvatar()
        {
            ChangeAvatar("https://models.readyplayer.me/667bd3ae5fbdba96d8b57f0d.glb");
        }

        [ContextMenu("TestSpeak")]
        public void TestSpeak()
        {
            Speak("https://cdn.pixabay.com/download/audio/2022/03/15/audio_314d887dfa.mp3?filename=drop-melody-72672.mp3");
        }

        /// <summary>
        /// Zero speed means teleport: the controller is set to the target each tick unless the
        /// target is still Vector3.zero, the networked default, so a teleport to the exact origin
        /// is ignored.
        /// </summary>
        public override void FixedUpdateNetwork()
        {
            if (MoveSpeed == 0)
            {
                if (TargetPosition != Vector3.zero)
                {
                    _kcc.SetPosition(TargetPosition);
                }
            }
            else
            {
                // Movement speed is applied through the environment processor, not through the
                // length of the input direction.
                _environmentProcessor.KinematicSpeed = MoveSpeed;
                // The direction is not normalized: a target of (0,0,-10) seen from a desired
                // position of (0,0,-4) gives (0,0,-6).
                var direction = TargetPosition - _kcc.Data.DesiredPosition;
                _kcc.SetInputDirection(direction);
            }
        }

        /// <summary>
        /// Only the input authority may send this, and it runs on the state authority, so the
        /// networked properties are written where they are authoritative.
        /// </summary>
        [Rpc(sources: RpcSources.InputAuthority, targets: RpcTargets.StateAuthority)]
        public void RPC_MoveToPosition(Vector3 targetPosition, float speed)
        {
            MoveSpeed = speed;
            TargetPosition = targetPosition;
        }

        [Rpc(sources: RpcSources.InputAuthority, targets: RpcTargets.StateAuthority)]
        public void RPC_SetTargetPosition(Vector3 teleportTargetPosition)
        {
            // Setting the speed to zero sends FixedUpdateNetwork into its snap branch.
            MoveSpeed = 0;
            TargetPosition = teleportTargetPosition;
        }
        
        public async void Speak(string soundURL)
        {
            LogHelper.LogWarning("[BOT] Speak " + soundURL);
            // The Photon Voice Recorder must be on the NetworkRunner's GameObject; without it the
            // sound is only logged as an error.
            if (!Runner.TryGetComponent<Photon.Voice.Unity.Recorder>(out var recorder))
            {
                LogHelper.LogError("Not found recorder in NetworkRunner ", Runner.gameObject);
                return;
            }

            // The local file name is the last segment of the URL path without its query string, so
            // two URLs that end in the same file name share one file.
            var savePath = System.IO.Path.Combine(Application.persistentDataPath, System.IO.Path.GetFileName(new System.Uri(soundURL).LocalPath));
            var localFileHandlerId = downloadManager.Enqueue(new FileDownloadRequest(soundURL, savePath), DuplicationEnqueuePolicy.RequestedFirst);
            // Loading waits until the download handle finishes, so the clip is read from a
            // complete file.
            await downloadManager.WaitAsync(localFileHandlerId);

            // On success the recorder switches its input to the loaded clip; a failed load is only
            // logged.
            await AudioUtils.LoadAudioClip(savePath,
                clip =>
                {
                    recorder.SourceType = Photon.Voice.Unity.Recorder.InputSourceType.AudioClip;
                    recorder.AudioClip = clip;
                },
                exception => { LogHelper.Log("Load audioClip failed: " + exception); });
        }

        public void ChangeAvatar(string avatarURL)
        {
            LogHelper.LogWarning("[BOT] RPC_SetAvatarUrl " + avatarURL);
            // The avatar change is sent through the loader's RPC, which carries the URL.
            _playerVisualLoader.RPC_SetAvatarUrl(avatarURL);
        }
    }
}
