/*
 * Shared animation driver for networked players: colliding with a Water-layer collider toggles a
 * networked swimming flag, and the Animator's grounded, flying, swimming and jumping bools are
 * refreshed from KCC data and networked flags. Subclasses read input in FixedUpdateNetworkOverride
 * and add parameters through the two ByPlatform hooks. Those hooks run after the base has cached
 * KCC data in _kccData and set its own bools. FixedUpdateNetwork writes the animator only on the
 * state authority, while Render writes it on every peer that has an animator.
 */
using Fusion;
using Fusion.Addons.KCC;
using Elrenex.Shared.Network.Player.Ik;
using UnityEngine;

namespace Elrenex.Shared.Network.Player.Animation
{
    public abstract class NetPlayerAnimControllerBase : NetworkBehaviour
    {
        private readonly int _isSwimmingHash = Animator.StringToHash("IsSwimming");
        private readonly int _isJumpingHash = Animator.StringToHash("IsJumping");
        private readonly int _isGroundedHash = Animator.StringToHash("IsGrounded");
        private readonly int _isFlyingHash = Animator.StringToHash("IsFlying");
        /// <summary>
        /// Networked so every peer's Render sees the state authority's values; subclasses write
        /// IsFlying and IsJumping from input.
        /// </summary>
        [Networked] protected bool IsSwimming { get; set; }
        [Networked] protected bool IsFlying { get; set; }
        [Networked] protected bool IsJumping { get; set; }
        protected KCCData _kccData;
        [SerializeField] protected Fusion.Addons.KCC.KCC _characterKCC;
        [SerializeField] public Animator _playerAnim;
        [SerializeField] private PlayerAvatarIkMaker _playerIkMaker;



        #region Unity functions
        public override void Spawned()
        {
            _characterKCC.OnCollisionEnter += KccOnOnCollisionEnter;
            _characterKCC.OnCollisionExit += KccOnOnCollisionExit;
        }

        private void KccOnOnCollisionEnter(Fusion.Addons.KCC.KCC kcc, KCCCollision kccCollision)
        {
            if (kccCollision.Collider.gameObject.layer.Equals(LayerMask.NameToLayer("Water")))
            {
                IsSwimming = true;
            }
        }

        private void KccOnOnCollisionExit(Fusion.Addons.KCC.KCC kcc, KCCCollision kccCollision)
        {
            // The exit event can carry no collider; returning early leaves IsSwimming unchanged.
            if (kccCollision.Collider == null)
            {
                return;
            }

            if (kccCollision.Collider.gameObject.layer.Equals(LayerMask.NameToLayer("Water")))
            {
                IsSwimming = false;
            }
        }

        #endregion
        #region Fusion Callback Functions

        public override void FixedUpdateNetwork()
        {
            FixedUpdateNetworkOverride();

            // Skipping when no animator is assigned lets SetAnimator attach one later without
            // errors here.
            if (_playerAnim != null && HasStateAuthority)
            {
                PlaySpeedAnim();
                PlayLocomotionAnimation();
            }
        }

        public override void Render()
        {
            if (_playerAnim != null)
            {
                PlaySpeedAnim();
                PlayLocomotionAnimation();
            }
        }

        public void SetAnimator(Animator playAnimator)
        {
            _playerAnim = playAnimator;
        }
        #endregion

        #region Private Function
        private void PlaySpeedAnim()
        {
            // Cached here so the subclass speed hook reads the same KCC snapshot.
            _kccData = _characterKCC.Data;
            PlaySpeedAnimationByPlatform();
        }

        private void PlayLocomotionAnimation()
        {
            // Hand IK is enabled when grounded in fixed data or when swimming or flying is off. It
            // is disabled only when the player is airborne while both swimming and flying.
            _playerIkMaker.EnableHandSolverIk(_characterKCC.FixedData.IsGrounded ||!IsSwimming || !IsFlying);
            _playerAnim.SetBool(_isGroundedHash, _characterKCC.Data.IsGrounded);
            _playerAnim.SetBool(_isFlyingHash, IsFlying);
            _playerAnim.SetBool(_isSwimmingHash, IsSwimming);
            _playerAnim.SetBool(_isJumpingHash, IsJumping);

            PlayLocomotionAnimationByPlatform();
        }

        protected abstract void FixedUpdateNetworkOverride();
        protected abstract void PlaySpeedAnimationByPlatform();
        protected abstract void PlayLocomotionAnimationByPlatform();
        #endregion
    }
}
