/*
 * Expands and collapses a settings tab with DOTween. Awake records each direct child of content
 * that has a RectTransform, with its position and scale. Start records the parent's size, wires
 * the button, sets the arrow and applies the expanded state without animation. Each click flips
 * the state and animates the parent's height between its original value and zero, the children's
 * scale and fade, and the arrow's rotation. Each animation kills the running tweens first, so
 * quick clicks restart from the current values.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace RENLELOR.Features.MainMenu.Settings
{
    public class CollapsibleTab : MonoBehaviour
    {
        [SerializeField] private Button toggleButton;
        [SerializeField] private RectTransform _parentContent;
        [SerializeField] private GameObject content;
        [SerializeField] private GameObject _imgArrowIcon;

        private readonly float _animationDuration = 0.3f;
        private readonly float _animationDurationParentContent = 0.4f;
        private readonly float _staggerDelay = 0.05f;

        /// <summary>
        /// The tab starts expanded; Start applies this state without animating.
        /// </summary>
        private bool _isExpanded = true;
        private readonly List<RectTransform> _childElements = new();
        private readonly List<Vector2> _originalPositions = new();
        private readonly List<Vector3> _originalScales = new();
        private Vector2 _originalSize;

        private const float _ArrowExpandedRotation = 0f;
        private const float _ArrowCollapsedRotation = 90f;

        /// <summary>
        /// Children without a RectTransform are skipped, so the three lists stay the same length
        /// and share indexes.
        /// </summary>
        private void Awake()
        {
            foreach (Transform child in content.transform)
            {
                if (!child.TryGetComponent(out RectTransform childLayout)) continue;
                _childElements.Add(childLayout);
                _originalPositions.Add(childLayout.anchoredPosition);
                _originalScales.Add(childLayout.localScale);
            }
        }

        private void Start()
        {
            // Taken in Start, after Awake, so expanding always animates back to this starting
            // size.
            _originalSize = _parentContent.sizeDelta;
            toggleButton.onClick.AddListener(TogglePanel);

            if (_imgArrowIcon != null)
            {
                _imgArrowIcon.transform.rotation = Quaternion.Euler(0, 0, _isExpanded ? _ArrowExpandedRotation : _ArrowCollapsedRotation);
            }

            UpdatePanelStateImmediate();
        }

        private void TogglePanel()
        {
            _isExpanded = !_isExpanded;
            AnimatePanel();
            AnimateChildren();
            AnimateArrowIcon();
        }

        private void UpdatePanelStateImmediate()
        {
            // A top pivot keeps the top edge fixed while the height shrinks or grows.
            _parentContent.pivot = new Vector2(0.5f, 1.0f);
            
            if (_isExpanded)
            {
                _parentContent.gameObject.SetActive(true);
                _parentContent.sizeDelta = _originalSize;
                foreach (var child in _childElements)
                {
                    child.gameObject.SetActive(true);
                }
            }
            else
            {
                _parentContent.sizeDelta = new Vector2(_originalSize.x, 0);
                _parentContent.gameObject.SetActive(false);

                foreach (var child in _childElements)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Expanding shows the parent at zero height and tweens it to the original size over 0.4s.
        /// Collapsing tweens it to zero and deactivates it only when the tween completes, so the
        /// shrink stays visible.
        /// </summary>
        private void AnimatePanel()
        {
            _parentContent.pivot = new Vector2(0.5f, 1.0f);
            
            _parentContent.DOKill();
            
            if (_isExpanded)
            {
                _parentContent.gameObject.SetActive(true);
                _parentContent.sizeDelta = new Vector2(_originalSize.x, 0);
                
                _parentContent.DOSizeDelta(_originalSize, _animationDurationParentContent)
                    .SetEase(Ease.Linear);
            }
            else
            {
                _parentContent.DOSizeDelta(new Vector2(_originalSize.x, 0), _animationDurationParentContent)
                    .SetEase(Ease.Linear)
                    .OnComplete(() =>
                    {
                        _parentContent.gameObject.SetActive(false);
                    });
            }
        }

        private void AnimateChildren()
        {
            int count = _childElements.Count;
            for (int i = 0; i < count; i++)
            {
                // The index walks forward when expanding and backward when collapsing, so i counts
                // from the first child or from the last.
                int index = _isExpanded ? i : (count - 1 - i);
                RectTransform child = _childElements[index];

                child.DOKill();
                // A CanvasGroup is added when missing so the child can be faded.
                CanvasGroup childCanvasGroup = child.GetComponent<CanvasGroup>();
                if (childCanvasGroup == null)
                {
                    childCanvasGroup = child.gameObject.AddComponent<CanvasGroup>();
                }

                if (_isExpanded)
                {
                    // Zero scale and full transparency are set before activating, so the child
                    // never shows at full size before its tween.
                    child.localScale = Vector3.zero;
                    childCanvasGroup.alpha = 0f;

                    child.gameObject.SetActive(true);

                    // Targeting the child lets child.DOKill on the next toggle also stop this
                    // sequence.
                    Sequence childSequence = DOTween.Sequence().SetTarget(child);
                    childSequence.AppendInterval(i * _staggerDelay);
                    childSequence.Join(child.DOScale(_originalScales[index], _animationDuration).SetEase(Ease.OutBack));
                    childSequence.Join(childCanvasGroup.DOFade(1f, _animationDuration).SetEase(Ease.OutQuad));
                }
                else
                {
                    Sequence childSequence = DOTween.Sequence().SetTarget(child);
                    childSequence.AppendInterval(i * _staggerDelay);
                    childSequence.Join(child.DOScale(Vector3.zero, _animationDuration).SetEase(Ease.InBack));
                    childSequence.Join(childCanvasGroup.DOFade(0f, _animationDuration).SetEase(Ease.InQuad));
                    // The child is hidden only after its scale and fade finish.
                    childSequence.OnComplete(() => child.gameObject.SetActive(false));
                }
            }
        }

        /// <summary>
        /// Rotates the arrow to 0° when expanded and 90° when collapsed over 0.3s; it does nothing
        /// if no arrow is assigned.
        /// </summary>
        private void AnimateArrowIcon()
        {
            if (_imgArrowIcon == null)
            {
                return;
            }

            _imgArrowIcon.transform.DOKill();
            var targetRotation = _isExpanded ? _ArrowExpandedRotation : _ArrowCollapsedRotation;
            _imgArrowIcon.transform.DORotate(new Vector3(0, 0, targetRotation), _animationDuration).SetEase(Ease.OutQuad);
        }
    }
}
