/*
 * Shared base for profile tabs as Unity components: each time the object is enabled, it asks the
 * subclass to build its tab. For the component's lifetime it wires an optional back button to the
 * subclass's OnBackToMainTab. It also supplies the normal, hover and selected item sprites that
 * child lists use, a loading popup toggle, and switching of the main profile panel between the
 * category overview and a single category list.
 */
using System;
using Elrenex.Core.Ioc;
using TORREBEX.UI.Management;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;
using VContainer;
using Elrenex.Core.ElrenexApiSdk;
using TORREBEX.UI.Components;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Binding]
    [Injectable(Scope.CLIENT_ROOT)]
    public abstract class BaseTabController : MonoBehaviour
    {
        [SerializeField]
        protected ProfileController profileController;
        [SerializeField]
        protected Sprite _spriteItemSelected;
        [SerializeField]
        protected Sprite _spriteItemNormal;
        [SerializeField]
        protected Sprite _spriteItemHover;
        [SerializeField]
        private Button btnBackToMainTab;
        [SerializeField]
        private GameObject panelMainProfile;
        [SerializeField]
        private GameObject popUpLoadingTransform;
        [Inject] protected PopupManager _popupManager;
        [Inject]protected ElrenexApi _elrenexApi;
        
        protected abstract void SetupTab();
        protected abstract void OnBackToMainTab();

        protected virtual void OnEnable()
        {
            // Runs on every enable, not only the first, so the tab rebuilds its content each time
            // it is shown.
            SetupTab();
        }

        protected virtual void Start()
        {
            // The button is optional; tabs without one skip both this listener and its removal in
            // OnDestroy.
            if (btnBackToMainTab != null)
                btnBackToMainTab.onClick.AddListener(OnBackToMainTab);
        }

        protected virtual void OnDestroy()
        {
            if (btnBackToMainTab != null)
                btnBackToMainTab.onClick.RemoveListener(OnBackToMainTab);
        }
        
        /// <summary>
        /// Callers don't wait for the popup, and any failure from the popup manager is caught and
        /// written to the console instead of reaching them.
        /// </summary>
        protected async void ShowLoadingCentreWindowPopup(bool isShow = true)
        {
            try
            {
                if (isShow)
                    await _popupManager.Show<RENLELOR.Features.Popups.LoadingPopup>(popUpLoadingTransform.transform,false);
                else
                    await _popupManager.Hide<RENLELOR.Features.Popups.LoadingPopup>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }
        
        /// <summary>
        /// True gives the selected sprite and false the normal one, so one call covers both looks
        /// of an item.
        /// </summary>
        public Sprite GetSpriteItemSelected(bool isSelected = true)
        {
            if (!isSelected)
                return _spriteItemNormal;
            return _spriteItemSelected;
        }

        public Sprite GetSpriteItemHover() => _spriteItemHover;
        
        protected virtual void ShowContainerCategories()
        {
            panelMainProfile.SetActive(true);
        }

        protected virtual void ShowContainerCategoriesList()
        {
            panelMainProfile.SetActive(false);
        }
    }
}
