/*
 * Plays a networked emote on the player's avatar. The input-authority client sends an RPC with a
 * clip name. Every peer, the sender included, loads that clip from Resources, puts it in the
 * override controller's "DefaultEmoji" slot and runs a coroutine that plays the emote state and
 * then restores the base controller. The Animator is set only when the visual loader raises its
 * avatar-loaded event. While the emote runs, the Emoji layer weight is 1 and the VRIK solver
 * weight is 0, and both flip back when the timer ends.
 */
using System.Collections;
using Fusion;
using RootMotion.FinalIK;
using Elrenex.Core.Fusion.Player.Loader;
using Elrenex.Core.Log;
using UnityEngine;

namespace Elrenex.Core.Fusion.Player.Animation.Emoji
{
    public class PlayerAnimationEmojiMaker : NetworkBehaviour
    {
        /// <summary>
        /// Full-path hash of the state the coroutine plays, computed once per instance.
        /// </summary>
        private readonly int EmojiAnimation = Animator.StringToHash("Emoji.Emoji Animation");

        [SerializeField] private AnimatorOverrideController _playerEmojiAnimOverride;
        [SerializeField] private RuntimeAnimatorController _playerAnimatorController;

        [SerializeField] private PlayerVisualLoader _playerVisualLoader;

        private Animator _playerAnimator;
        private UnityEngine.Coroutine _playEmojiCoroutine;

        public void Awake()
        {
            // _playerAnimator stays null until this event fires, so emotes depend on the avatar
            // having loaded first.
            _playerVisualLoader.OnAvatarLoaded.AddListener(OnAvatarLoaded);
        }

        private void OnAvatarLoaded(GameObject goAvatar)
        {
            LogHelper.Log("PlayerAnimationEmojiMaker OnAvatarLoaded");
            _playerAnimator = goAvatar.GetComponent<Animator>();
        }

        /// <summary>
        /// InvokeLocal makes the sender run the emote as well, so every peer calls
        /// PlayAnimationEmojiByName with the same name.
        /// </summary>
        [Rpc(RpcSources.InputAuthority, RpcTargets.All, InvokeLocal = true)]
        public void RPC_ShowEmojiAnimation(string emojiAnimationName)
        {
            PlayAnimationEmojiByName(emojiAnimationName);
        }

        private IEnumerator PlayerEmojiAnimation(float emojiAnimLength, System.Action onAnimationFinished)
        {
            EnablePlayerIk(false);
            _playerAnimator.Play(EmojiAnimation);
            // Waits the clip length plus 0.3 seconds: for a 2 s clip the loop exits after about
            // 2.3 s of frames, once remainingTime drops below zero.
            float remainingTime = emojiAnimLength + 0.3f;
            while (remainingTime >= 0)
            {
                remainingTime -= Time.deltaTime;
                yield return null;
            }

            // IK is restored before the callback swaps back to the base controller.
            EnablePlayerIk(true);
            onAnimationFinished?.Invoke();
        }

        private void PlayAnimationEmojiByName(string syncEmojiAnimationName)
        {
            // The name is a Resources path; a missing clip is logged and leaves the controller and
            // any running emote untouched.
            var emojiAnim = GetEmojiAnimByName(syncEmojiAnimationName);
            if (emojiAnim != null)
            {
                // The slot is overridden on the shared override asset and then assigned, so the
                // emote state plays the requested clip.
                _playerEmojiAnimOverride["DefaultEmoji"] = emojiAnim;
                _playerAnimator.runtimeAnimatorController = _playerEmojiAnimOverride;
            }
            else
            {
                LogHelper.LogError("Not found animation name [" + syncEmojiAnimationName + "] ", gameObject);
                return;
            }

            // Stopping a running emote keeps one timer per player; the stopped coroutine never
            // restores IK, and the new one does so when it ends.
            if (_playEmojiCoroutine != null) StopCoroutine(_playEmojiCoroutine);
            _playEmojiCoroutine = StartCoroutine(PlayerEmojiAnimation(emojiAnim.length,
                () =>
                {
                    _playerAnimator.runtimeAnimatorController = _playerAnimatorController;
                    StopCoroutine(_playEmojiCoroutine);
                }));
        }


        private void EnablePlayerIk(bool isEnable)
        {
            // Passing false starts the emote (layer weight 1, IK weight 0); passing true restores
            // normal IK (layer weight 0, IK weight 1).
            _playerAnimator.SetLayerWeight(_playerAnimator.GetLayerIndex("Emoji"), isEnable ? 0 : 1);


            if (_playerAnimator.TryGetComponent(out VRIK vrik))
            {
                vrik.solver.IKPositionWeight = isEnable ? 1 : 0;
            }
            else
            {
                LogHelper.LogError("Not found VRIK to set emoji !!! ", gameObject);
            }
        }

        private AnimationClip GetEmojiAnimByName(string emojiAnimationName)
        {
            return Resources.Load<AnimationClip>(emojiAnimationName);
        }

        /// <summary>
        /// Editor context-menu hook that sends the RPC with emojiAnimationNameToTest, so a test
        /// takes the same networked path.
        /// </summary>
        [ContextMenu("SetEmoji")]
        public void SetEmoji()
        {
            RPC_ShowEmojiAnimation(emojiAnimationNameToTest);
        }

        public string emojiAnimationNameToTest;
    }
}
