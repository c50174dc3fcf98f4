/*
 * View models for world listings. UIWorldItemViewModel copies one WorldTemplate into bindable
 * properties. WorldCategoryViewModel builds one such item per template, gives each item the
 * category's sprites and routes each item's click to the base category.
 */
using System.Collections.Generic;
using TORREBEX.UI.Features.DataFake;
using static TORREBEX.UI.Features.DataFake.TypesFake;
using UnityEngine;
using UnityWeld.Binding;

namespace RENLELOR.Features.MainMenu.Profiles
{
    public class UIWorldItemViewModel : BaseItemViewModel<WorldTemplate>
    {
        private string _worldId;
        [Binding]
        public string WorldId
        {
            get => _worldId;
            set
            {
                if (Equals(_worldId, value)) return;
                _worldId = value;
                OnPropertyChanged(nameof(WorldId));
            }
        }
        
        private string _worldFileUrl;
        [Binding]
        public string WorldFileUrl
        {
            get => _worldFileUrl;
            set
            {
                if (Equals(_worldFileUrl, value)) return;
                _worldFileUrl = value;
                OnPropertyChanged(nameof(WorldFileUrl));
            }
        }
        
        private string _worldName;
        [Binding]
        public string WorldName
        {
            get => _worldName;
            set
            {
                if (Equals(_worldName, value)) return;
                _worldName = value;
                OnPropertyChanged(nameof(WorldName));
            }
        }
      
        private string _worldThumbnailUrl;
        [Binding]
        public string WorldThumbnailUrl
        {
            get => _worldThumbnailUrl;
            set
            {
                if (Equals(_worldThumbnailUrl, value)) return;
                _worldThumbnailUrl = value;
                OnPropertyChanged(nameof(WorldThumbnailUrl));
            }
        }

        public UIWorldItemViewModel(WorldTemplate worldTemplate)
        {
            currentDataTemplate = worldTemplate;
            WorldId = worldTemplate.id;
            WorldFileUrl = worldTemplate.fileUrl;
            // Name and thumbnail go straight to their fields, so unlike id and file URL they raise
            // no change notification while the item is built.
            _worldName = worldTemplate.name;
            _worldThumbnailUrl = worldTemplate.thumbnailUrl;
        }
    }

    public class WorldCategoryViewModel : BaseCategoryViewModel<UIWorldItemViewModel, WorldTemplate>
    {
        /// <summary>
        /// This overload leaves the item sprites at whatever values the base view model holds.
        /// </summary>
        public WorldCategoryViewModel(string typeName, List<WorldTemplate> worldTemplatesData)
        {
            TypeName = typeName;
            Template = worldTemplatesData;
            SetupWorldCategoryList(worldTemplatesData);
        }
        
        /// <summary>
        /// The sprites are stored before the list is built, because SetupWorldCategoryList copies
        /// them onto each item.
        /// </summary>
        public WorldCategoryViewModel(string typeName, List<WorldTemplate> worldTemplatesData, Sprite spriteSelected, Sprite spriteNormal, Sprite spriteHover)
        {
            TypeName = typeName;
            Template = worldTemplatesData;
            _spriteItemSelected = spriteSelected;
            _spriteItemNormal = spriteNormal;
            _spriteItemHover = spriteHover;
            SetupWorldCategoryList(worldTemplatesData);
        }

        
        private void SetupWorldCategoryList(List<WorldTemplate> worldTemplatesData)
        {
            // Old subscriptions and items are removed first, so a rebuild replaces the list
            // instead of adding to it.
            CleanupListenerItemClickEntered(); // Cleanup subscription.
            CategoryListItems.Clear();
            
            // An empty template list leaves the category with no items.
            foreach (var worldTemplate in worldTemplatesData)
            {
                var item = new UIWorldItemViewModel(worldTemplate);
                item.SpriteSelected = _spriteItemNormal;
                item.spriteHover = _spriteItemHover;
                item.spriteNormal = _spriteItemNormal;
                // Clicks on any item go to the base category's OnListenerItemClickEntered.
                item.OnClickEntered += OnListenerItemClickEntered;
                CategoryListItems.Add(item);
            }
        }
    }
}
