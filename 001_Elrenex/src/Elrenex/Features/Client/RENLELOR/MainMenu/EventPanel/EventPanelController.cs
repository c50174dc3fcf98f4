/*
 * Drives the main-menu event panel, which shows event categories and their lists in two
 * EnhancedScroller views, with a category dropdown and a back button. It pulls data through
 * injected managers and the API client. Each time the object is enabled, it resets the category
 * scroller, makes itself that scroller's delegate, hooks up the dropdown and back button, starts a
 * delayed load coroutine and fires an event request.
 */
using System;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using Elrenex._App.Features.CLIENT.RENLELOR.MainMenu.Datas.Events;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Core.ElrenexApiSdk;
using TORREBEX.UI.Features.MainMenu.Datas;
using TORREBEX.UI.Management;
using Elrenex.Features.CLIENT.UI_NAVIGATION;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityWeld.Binding;
using VContainer;
using Object = UnityEngine.Object;

namespace Elrenex.Features.Client.RENLELOR.MainMenu.EventPanel
{
    [Injectable(Scope.CLIENT_ROOT)]
    [Binding]
    public partial class EventPanelController : MonoBehaviour, IEnhancedScrollerDelegate
    {
        [SerializeField] private EnhancedScroller _scrollerCategories;
        [SerializeField] private EnhancedScroller _scrollerCategoryList;
        [SerializeField] private EnhancedScrollerCellView _categoriesCellViewPrefab;
        [SerializeField] private EnhancedScrollerCellView _categoryListCellViewPrefab;

        [SerializeField] private GameObject _containerCategories;
        [SerializeField] private GameObject _containerCategoriesList;

        [SerializeField] private Button _btnBackContainerCategories;

        [SerializeField] private TMP_Dropdown _dropdownCategories;

        [Inject] private ScreenManager _screenManager;
        [Inject] private WindowManager _windowManager;
        [Inject] private PopupManager _popupManager;

        [Inject] private MainMenuDataManager _mainMenuDataManager;
        [Inject] private ElrenexApi _elrenexApi;

        private readonly List<EventCategoryGridData> _worldCategoryGridData = new();
        private readonly List<EventGridData> _eventGridData = new();

        private bool _isShowingCategoryList;
        private Coroutine _loadDataCoroutine;

        private void OnEnable()
        {
            _scrollerCategories.ClearAll();

            _scrollerCategories.Delegate = this;

            _dropdownCategories.onValueChanged.AddListener(OnDropdownValueChanged);

            _btnBackContainerCategories.onClick.AddListener(OnBackToCategories);
            // Keeps the running coroutine's handle in _loadDataCoroutine, since StopCoroutine
            // needs that handle to end it.
            _loadDataCoroutine = StartCoroutine(DelayedLoadDataCoroutine());
            TestEventAPI();
        }

        [ContextMenu("Test Event API")]
        public async void TestEventAPI()
        {
            await _elrenexApi.EventServiceClient.GetEventAsync("1160194398617641");
        }
    }
}
