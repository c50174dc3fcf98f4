/*
 * Animates a UI item on pointer hover. Entering slides and grows one container and fades in a
 * button container; leaving reverses this and closes a popup menu. Pointer events come from a
 * UIInteractionHandler on the same object, subscribed in OnEnable and removed in OnDisable, and a
 * more-action button opens the popup. Each animation is one DOTween sequence held in
 * _currentSequence, which is killed before a new one starts and whenever the item resets. The
 * button container only takes clicks and raycasts after the hover animation completes, and
 * SetEnabled switches animations off or on and snaps the item to its resting state.
 */
using UnityEngine;
using DG.Tweening;
using RENLELOR.Handler;
using UnityEngine.UI;

namespace TORREBEX.UI.Features.Common
{
    public class UIItemAnimateController : MonoBehaviour
    {
        [SerializeField] private GameObject _containerSocial;
        [SerializeField] private GameObject _containerButton;
        [SerializeField] private GameObject _containerPopupMenu;
        [SerializeField] private Button _btnMoreAction;
        /// <summary>
        /// When set, the hover and popup handlers return early and the item stays in its resting
        /// state.
        /// </summary>
        [SerializeField] private bool _disableAnimations;
        private UIInteractionHandler _interactionHandler;
        private RectTransform _targetRectTransformResize;
        /// <summary>
        /// Controls both the fade and whether the buttons accept input.
        /// </summary>
        private CanvasGroup _containerButtonCanvasGroup;
        
        // Constants for animation
        private const float ANIMATION_DURATION = 0.3f;
        /// <summary>
        /// Resting and hovered anchored Y and height of the resized container; the hover pose sits
        /// higher and is taller.
        /// </summary>
        private const float NORMAL_Y_POSITION = -70F;
        private const float HOVER_Y_POSITION = -47.55F;
        private const float NORMAL_HEIGHT = 71F;
        private const float HOVER_HEIGHT = 115F;

        /// <summary>
        /// True while hovered. AnimateRectTransform reads it to choose the fade target, so it must
        /// be set before that method is called.
        /// </summary>
        private bool _isAnimateState;
        private Sequence _currentSequence;
        
        private void Awake()
        {
            // Adds the handler if it is missing, so hover events can always be subscribed to.
            _interactionHandler = GetComponent<UIInteractionHandler>();
            if (!_interactionHandler)
            {
                _interactionHandler = gameObject.AddComponent<UIInteractionHandler>();
            }
            if (_containerSocial != null)
            {
                _targetRectTransformResize = _containerSocial.GetComponent<RectTransform>();
            }
            if (_containerButton != null)
            {
                _containerButtonCanvasGroup = _containerButton.GetComponent<CanvasGroup>();
                if (_containerButtonCanvasGroup == null)
                {
                    // Created when absent, so fading and input toggling work on any assigned
                    // button container.
                    _containerButtonCanvasGroup = _containerButton.AddComponent<CanvasGroup>();
                }
            }
            if (_btnMoreAction != null)
            {
                _btnMoreAction.onClick.AddListener(OnClickMoreAction);
            }
        }
        
        private void OnEnable()
        {
            if (_disableAnimations)
            {
                ResetToNormalState();
                return;
            }
            if (_interactionHandler != null)
            {
                // Removing first keeps the handlers from being attached twice when OnEnable also
                // runs from SetEnabled.
                _interactionHandler.onPointerEnter -= OnReceiverHoverEntered;
                _interactionHandler.onPointerExit -= OnReceiverHoverExited;
            
                _interactionHandler.onPointerEnter += OnReceiverHoverEntered;
                _interactionHandler.onPointerExit += OnReceiverHoverExited;
            }
            ResetToNormalState();
            
            if (_containerButton != null)
            {
                // The container stays active; whether it is seen depends on the canvas group
                // alpha, which ResetToNormalState sets to 0.
                _containerButton.SetActive(true);
            }
        }

        private void OnDisable()
        {
            // Clean up animations and event listeners
            if (_currentSequence != null && _currentSequence.IsActive())
            {
                _currentSequence.Kill();
            }
            if (_interactionHandler != null)
            {
                _interactionHandler.onPointerEnter -= OnReceiverHoverEntered;
                _interactionHandler.onPointerExit -= OnReceiverHoverExited;
            }
            // Snaps back so that a re-enabled item does not start half-expanded.
            ResetToNormalState();
        }
        
        private void OnDestroy()
        {
            if (_btnMoreAction != null)
            {
                _btnMoreAction.onClick.RemoveListener(OnClickMoreAction);
            }
        }
        
        private void OnClickMoreAction()
        {
            if (_disableAnimations || _containerPopupMenu == null)
            {
                return;
            }
            _containerPopupMenu.SetActive(true);
        }

        protected virtual void OnReceiverHoverEntered(GameObject obj)
        {
            if (_disableAnimations)
            {
                return;
            }
            _isAnimateState = true;
            // Button input is turned on only once the expand finishes.
            AnimateRectTransform(HOVER_Y_POSITION, HOVER_HEIGHT, AnimateRectSuccess);
        }

        protected virtual void OnReceiverHoverExited(GameObject obj)
        {
            if (_disableAnimations)
            {
                return;
            }
            _isAnimateState = false;
            // Input is switched off at the end of the collapse, so the buttons stay clickable
            // while they fade out.
            AnimateRectTransform(NORMAL_Y_POSITION, NORMAL_HEIGHT, () => SetupUIContainerButton(false));
            if (_containerPopupMenu != null)
            {
                _containerPopupMenu.SetActive(false);
            }
        }
        
        private void AnimateRectSuccess()
        {
            if (_disableAnimations)
            {
                return;
            }
            SetupUIContainerButton(true);
        }
        
        private void SetupUIContainerButton(bool isActive)
        {
            if (_containerButtonCanvasGroup != null)
            {
                _containerButtonCanvasGroup.blocksRaycasts = isActive;
                _containerButtonCanvasGroup.interactable = isActive;
            }
        }

        private void AnimateRectTransform(float targetYPosition, float targetHeight, System.Action onComplete = null)
        {
            // Needs both the resized container and the canvas group; without them no animation
            // runs and onComplete is never called.
            if (_disableAnimations || _targetRectTransformResize == null || _containerButtonCanvasGroup == null)
                return;
            // Killing a running sequence leaves values where they stopped. The new tweens then
            // start from the current pose, so a quick exit reverses a half-finished enter.
            if (_currentSequence != null && _currentSequence.IsActive())
            {
                _currentSequence.Kill();
            }
            _currentSequence = DOTween.Sequence();

            _currentSequence.Append(_targetRectTransformResize
                .DOAnchorPosY(targetYPosition, ANIMATION_DURATION)
                .SetEase(Ease.InQuad));

            // Join runs the size and fade tweens in parallel with the position tween, so the whole
            // sequence lasts ANIMATION_DURATION.
            _currentSequence.Join(_targetRectTransformResize
                .DOSizeDelta(new Vector2(_targetRectTransformResize.sizeDelta.x, targetHeight), ANIMATION_DURATION)
                .SetEase(Ease.InQuad));
            _currentSequence.Join(_containerButtonCanvasGroup.DOFade(_isAnimateState ? 1 : 0, ANIMATION_DURATION).SetEase(Ease.InQuad));
            // DOTween does not fire OnComplete on a plain Kill, so a cancelled enter never turns
            // input on.
            _currentSequence.OnComplete(() => { onComplete?.Invoke();});
        }
        
        private void ResetToNormalState()
        {
            if (_currentSequence != null && _currentSequence.IsActive())
            {
                _currentSequence.Kill();
            }
            
            _isAnimateState = false;
            if (_targetRectTransformResize != null)
            {
                // Keeps the current x and resets only the vertical pose.
                _targetRectTransformResize.anchoredPosition = new Vector2(
                    _targetRectTransformResize.anchoredPosition.x, 
                    NORMAL_Y_POSITION);
                    
                _targetRectTransformResize.sizeDelta = new Vector2(
                    _targetRectTransformResize.sizeDelta.x,
                    NORMAL_HEIGHT);
            }
            if (_containerButtonCanvasGroup != null)
            {
                _containerButtonCanvasGroup.alpha = 0f;
                _containerButtonCanvasGroup.blocksRaycasts = false;
                _containerButtonCanvasGroup.interactable = false;
            }
            if (_containerPopupMenu != null)
            {
                _containerPopupMenu.SetActive(false);
            }
        }
        
        public void SetEnabled(bool enabled)
        {
            // Disabling sets this.enabled to false, which runs OnDisable and detaches the hover
            // handlers before the final reset.
            _disableAnimations = !enabled;
            if (enabled && this.enabled)
            {
                // Already enabled, so OnEnable will not rerun on its own; run it to attach the hover handlers.
                OnEnable();
            }
            this.enabled = enabled;
            ResetToNormalState();
        }
    }
}
