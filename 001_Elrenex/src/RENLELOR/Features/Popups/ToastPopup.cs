/*
 * Clickable toast popup. Initialize slides it to a fixed anchored Y with a linear DOTween move,
 * and ApplyConfig fills title and description and stores the config's click action. Pointer events
 * swap between hover and normal borders and play UI sounds. A click plays a sound, runs the stored
 * action, then starts hiding the popup. OnEnable resets the borders so a reused instance starts
 * unhighlighted.
 */
using System;
using System.Threading.Tasks;
using DG.Tweening;
using Elrenex.Core.Ioc;
using Elrenex.Core.Settings.Sound;
using TORREBEX.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RENLELOR.Features.Popups
{
    [Injectable(Scope.CLIENT_ROOT)]
    public class ToastPopup : Popup, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [Header("UI References")]
        [SerializeField] private TextMeshProUGUI _txtTitle;
        [SerializeField] private TextMeshProUGUI _txtDescription;
        [SerializeField] private GameObject _borderHover;
        [SerializeField] private GameObject _borderNormal;

         [Header("Animation Settings")]
         [SerializeField] private float targetPosY = 525f; // Target Y-position for the animation
         [SerializeField] private float animationDuration = 0.5f; // Duration of the animation
 
         /// <summary>
         /// Set only from a non-null config; a null config keeps the previous action.
         /// </summary>
         private Action _onClickAction;

         public override void Initialize()
         {
             base.Initialize();
             AnimateToTargetY();
         }
         
         public override void ApplyConfig(PopupConfig config)
         {
             base.ApplyConfig(config);

             // A null config still reaches base.ApplyConfig but leaves the texts and action
             // unchanged.
             if (config != null)
             {
                 _txtTitle.text = config.Title;
                 _txtDescription.text = config.Message;
                 _onClickAction = config.OnClick;
             }
         }

        private void OnEnable()
        {
            if (_borderHover != null)
                _borderHover.SetActive(false);

            if (_borderNormal != null)
                _borderNormal.SetActive(true);
        }

        public async override Task HideAsync()
        {
            await base.HideAsync();
        }

        /// <summary>
        /// Needs a RectTransform on the same object; without one, nothing moves.
        /// </summary>
        private void AnimateToTargetY()
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                // Kill any existing animation to avoid conflicts
                rectTransform.DOKill();

                // Animate the Y-position of the RectTransform
                rectTransform.DOAnchorPosY(targetPosY, animationDuration)
                    .SetEase(Ease.Linear);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
         {
             // Show hover border
             if (_borderHover != null)
                 _borderHover.SetActive(true);

             // Hide normal border
             if (_borderNormal != null)
                 _borderNormal.SetActive(false);
             
             // Null-conditional call, so a missing sound controller just skips the sound.
             _renderSoundController?.PlaySoundUI(UISoundType.ButtonEnterToast);
         }

         public void OnPointerExit(PointerEventData eventData)
         {
             // Hide hover border
             if (_borderHover != null)
                 _borderHover.SetActive(false);

             // Show normal border
             if (_borderNormal != null)
                 _borderNormal.SetActive(true);
         }

         public void OnPointerClick(PointerEventData eventData)
         {
             _renderSoundController?.PlaySoundUI(UISoundType.ButtonToastClick);
             _onClickAction?.Invoke();
             // HideAsync is not awaited, so the handler returns before hiding finishes; the click
             // action has already run by then.
             HideAsync();
         }
    }
}
