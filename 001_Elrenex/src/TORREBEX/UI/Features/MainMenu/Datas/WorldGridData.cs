/*
 * Turns a WorldData into a grid entry by copying its fields one by one, and adds a selection flag
 * that reports changes through a delegate. Clone makes a shallow copy without the delegate.
 */
using Elrenex.Shared.Datas;

namespace TORREBEX.UI.Features.MainMenu.Datas
{
    public class WorldGridData : WorldData
    {
        public SelectedChangedDelegate selectedChanged;

        private bool _selected;
        public bool Selected
        {
            get => _selected;
            set
            {
                // Setting the current value again does nothing, so listeners are told only about
                // real changes.
                if (_selected != value)
                {
                    _selected = value;
                    selectedChanged?.Invoke(_selected);
                }
            }
        }

        public WorldGridData() { }
        public WorldGridData(WorldData source)
        {
            // A null source gives an entry with default field values instead of throwing.
            if (source == null) return;

            WorldId = source.WorldId;
            TemplateKey = source.TemplateKey;
            TemplateId = source.TemplateId;
            TemplateVersion = source.TemplateVersion;
            OwnerId = source.OwnerId;
            Metadata = source.Metadata;
            Status = source.Status;
            PublishStatus = source.PublishStatus;
            Thumbnail = source.Thumbnail;
            Likes = source.Likes;
            Joins = source.Joins;
            TotalDuration = source.TotalDuration;
            Trending = source.Trending;
            CreatedAt = source.CreatedAt;
            UpdatedAt = source.UpdatedAt;
            IsLikes = source.IsLikes;
        }

        public WorldGridData Clone()
        {
            WorldGridData cloned = (WorldGridData)MemberwiseClone();
            // MemberwiseClone also copies the delegate reference, so clearing it stops the clone's
            // selection changes from reaching the original's listeners; the selected state is
            // kept.
            cloned.selectedChanged = null;
            return cloned;
        }
    }
}
