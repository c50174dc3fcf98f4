/*
 * Screen variant of the toast, with the same title, description, hover borders, sounds and click
 * behaviour as ToastPopup. Its content arrives through OnDataReceived as a PopupConfig instead of
 * ApplyConfig. Initialize only calls the base implementation.
 */
using System;
using DG.Tweening;
using Elrenex.Core.Ioc;
using Elrenex.Core.Settings.Sound;
using TORREBEX.UI.Components;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RENLELOR.Features.Popups
{
    public class ToastScreen : TORREBEX.UI.Components.Screen, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
    {
        [Header("UI References")]
        [SerializeField] private TextMeshProUGUI _txtTitle;
        [SerializeField] private TextMeshProUGUI _txtDescription;
        [SerializeField] private GameObject _borderHover;
        [SerializeField] private GameObject _borderNormal;

         [Header("Animation Settings")]
         [SerializeField] private float targetPosY = 525f; // Target Y-position for the animation
         [SerializeField] private float animationDuration = 0.5f; // Duration of the animation
 
         private Action _onClickAction;

         public override void Initialize()
         {
             base.Initialize();
         }
         
         protected override void OnDataReceived(object data)
         {
             base.OnDataReceived(data);

             // Data of any other type leaves the texts and click action as they were.
             if (data is PopupConfig config)
             {
                 _txtTitle.text = config.Title;
                 _txtDescription.text = config.Message;
                 _onClickAction = config.OnClick;
             }
         }

        /// <summary>
        /// Resets to the normal border each time the screen is enabled, so a reused instance starts
        /// unhighlighted.
        /// </summary>
        private void OnEnable()
        {
            if (_borderHover != null)
                _borderHover.SetActive(false);

            if (_borderNormal != null)
                _borderNormal.SetActive(true);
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

         /// <summary>
         /// Exit plays no sound; only enter and click do.
         /// </summary>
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
