/*
 * Binds one world's display data and drives the join flow from a profile item. SetData copies the
 * id, thumbnail, name and description from the world into bound properties that notify only on
 * change. Selecting raises OnClickEntered. The use action opens a confirm popup; on confirmation
 * the main menu is hidden, a loading screen is shown and a join request is sent, and the confirm
 * popup is hidden whatever the answer. Hover and exit swap the highlight sprite only while the
 * item is unselected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Elrenex.Core.Ioc;
using Elrenex.Service.Worlds;
using TORREBEX.UI;
using TORREBEX.UI.Components;
using TORREBEX.UI.Management;
using RENLELOR.Features.Popups;
using RENLELOR.Features.Loading;
using Elrenex.Features.Client.Runner;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Datas;

using UnityEngine;
using UnityWeld.Binding;
using VContainer;
using Debug = UnityEngine.Debug;

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Injectable(Scope.CLIENT_ROOT)]
    [Binding]
    public class WorldProfileInformationViewModel : MonoBehaviour, INotifyPropertyChanged
    {
        public event Action<WorldProfileInformationViewModel> OnClickEntered;

        /// <summary>
        /// World last passed to SetData or the constructor; the join confirmation reads its name
        /// and joins it.
        /// </summary>
        public WorldData currentWorldTemplate;
        public Sprite spriteSelected;
        public Sprite spriteHover;
        public Sprite spriteNormal;
        [Inject] private WindowManager _windowManager;
        [Inject] private PopupManager _popupManager;
        [Inject] private ScreenManager _screenManager;
        
        [Inject] private JoinWorldRequester _joinWorldRequester;

        private bool _isSelected;
        private bool _isCurrent;
        private string _worldId;
        private string _worldFileUrl;
        private string _worldName;
        private string _description;
        private string _worldThumbnailUrl;
        private Sprite _spriteSelected;

        /// <summary>
        /// Every bound setter below returns early on an equal value; otherwise it stores the value
        /// and raises PropertyChanged under its own name through CallerMemberName.
        /// </summary>
        [Binding]
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (Equals(_isSelected, value)) return;
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public bool IsCurrent
        {
            get => _isCurrent;
            set
            {
                if (Equals(_isCurrent, value)) return;
                _isCurrent = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public string WorldId
        {
            get => _worldId;
            set
            {
                if (Equals(_worldId, value)) return;
                _worldId = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string WorldFileUrl
        {
            get => _worldFileUrl;
            set
            {
                if (Equals(_worldFileUrl, value)) return;
                _worldFileUrl = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string WorldName
        {
            get => _worldName;
            set
            {
                if (Equals(_worldName, value)) return;
                _worldName = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public string Description
        {
            get => _description;
            set
            {
                if (Equals(_description, value)) return;
                _description = value;
                OnPropertyChanged();
            }
        }
        
        [Binding]
        public string WorldThumbnailUrl
        {
            get => _worldThumbnailUrl;
            set
            {
                if (Equals(_worldThumbnailUrl, value)) return;
                _worldThumbnailUrl = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public Sprite SpriteSelected
        {
            get => _spriteSelected;
            set
            {
                if (Equals(_spriteSelected, value)) return;
                _spriteSelected = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Performs the same assignments as SetData.
        /// </summary>
        public WorldProfileInformationViewModel(WorldData worldTemplate, bool isCurrent = false)
        {
            currentWorldTemplate = worldTemplate;
            IsCurrent = isCurrent;
            WorldId = currentWorldTemplate.WorldId;
            WorldThumbnailUrl = currentWorldTemplate.Thumbnail;
            WorldName = currentWorldTemplate.Metadata.Name;
            Description = currentWorldTemplate.Metadata.Description;
        }

        /// <summary>
        /// Expects the world and its Metadata to be non-null, because the name and description are
        /// read from Metadata. Omitting isCurrent sets IsCurrent back to false. WorldFileUrl is not
        /// touched here, so it keeps its earlier value.
        /// </summary>
        public void SetData(WorldData worldTemplate, bool isCurrent = false)
        {
            currentWorldTemplate = worldTemplate;
            IsCurrent = isCurrent;
            WorldId = currentWorldTemplate.WorldId;
            WorldThumbnailUrl = currentWorldTemplate.Thumbnail;
            WorldName = currentWorldTemplate.Metadata.Name; 
            Description = currentWorldTemplate.Metadata.Description;
        }
        
        /// <summary>
        /// Unlike HandleOnClickEntered, this returns early while already selected, so repeated
        /// toggle changes raise OnClickEntered only once per selection.
        /// </summary>
        [Binding]
        public void HandleToggleOnValueChanged()
        {
            if (IsSelected) return;
            
            IsSelected = true;
            OnClickEntered?.Invoke(this);
        }

        [Binding]
        public void HandleOnClickEntered()
        {
            IsSelected = true;
            OnClickEntered?.Invoke(this);
        }
        
        [Binding]
        public void HandlerPointerClickUseItem()
        {
            JoinWorld();
        }
        
        /// <summary>
        /// async void: awaits the confirm popup in the center window, then attaches a local handler
        /// that detaches itself on its first call, so each answer is handled once. The handler
        /// reads currentWorldTemplate when it runs, not when the popup opened, so a SetData call in
        /// between changes which world is joined.
        /// </summary>
        async void JoinWorld()
        {
            PopupConfig config = new PopupConfig
            {
                Message = $"Are you sure go to the world {currentWorldTemplate.Metadata.Name}"
            };
            var confirmPopup =  await _popupManager.Show<ConfirmPopup>(_windowManager.GetWindow<CenterWindow>().transform, false, config);
            void confirmHandler(bool isConfirm)
            {
                confirmPopup.OnActionConfirm -= confirmHandler;
                OnListenerActionConfirmPopup(isConfirm, currentWorldTemplate);
            }
            
            confirmPopup.OnActionConfirm += confirmHandler;
        }
        
        /// <summary>
        /// On confirm, it waits for the main menu to hide, starts the loading screen without
        /// awaiting it, and sends the join request right away. On either answer, hiding the confirm
        /// popup comes last.
        /// </summary>
        async void OnListenerActionConfirmPopup(bool isConfirm, WorldData worldData)
        {
            if (isConfirm)
            {
                await _screenManager.Hide<MainMenuScreen>();
                
               ShowLoadingScreen();
                _joinWorldRequester.SendJoinWorldRequest(worldData);
            }
            await _popupManager.Hide<ConfirmPopup>();
        }
        
        /// <summary>
        /// Builds a screen config with a welcome text and a fixed scale, then shows LoadingScreen;
        /// the caller does not wait for this to finish.
        /// </summary>
        private async void ShowLoadingScreen()
        {
            var loadingScreenConfig = new ScreenConfig()
                .GetBuilder()
                .WithData("Welcome to the Loading!")
                .WithScale(new Vector3(0.0008f, 0.0008f, 0.0008f))
                .Build();

            await _screenManager.Show<LoadingScreen>(false, loadingScreenConfig);
        }

        /// <summary>
        /// Hover and exit leave the sprite alone while selected, so the selected look survives
        /// pointer movement.
        /// </summary>
        [Binding]
        public void HandlerPointerHover()
        {
            if (!IsSelected)
            {
                SpriteSelected = spriteHover;
            }
        }

        [Binding]
        public void HandlerPointerExit()
        {
            if (!IsSelected)
            {
                SpriteSelected = spriteNormal;
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Generic setter helper: returns false without notifying when the default comparer finds
        /// the values equal, and returns true after storing and notifying.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
