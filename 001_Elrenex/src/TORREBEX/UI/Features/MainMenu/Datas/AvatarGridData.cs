/*
 * Wraps avatar data from either of two response types as a selectable grid item. It adds a like
 * status and a selection flag that notifies a single listener when it changes. Clone produces an
 * unselected copy with no listener.
 */
using Elrenex.Service.Avatar.Types;
using Elrenex.Shared.Datas;
using System;
using System.Collections.Generic;

namespace TORREBEX.UI.Features.MainMenu.Datas
{
    public class AvatarGridData : AvatarVersionsResponse
    {
        /// <summary>
        /// Invoked with the new value only when Selected actually changes, so listeners see real
        /// transitions and never repeats.
        /// </summary>
        public SelectedChangedDelegate selectedChanged;

        private bool _selected = false;

        public AvatarLikeStatus LikeStatus { get; set; }

        public bool Selected
        {
            get { return _selected; }
            set
            {
                if (_selected != value)
                {
                    _selected = value;
                    if (selectedChanged != null)
                    {
                        selectedChanged(_selected);
                    }
                }
            }
        }

        public AvatarGridData() : base() { }

        /// <summary>
        /// A null source returns an object holding only the base constructor's defaults.
        /// </summary>
        public AvatarGridData(AvatarVersionsResponse source) : base()
        {
            if (source == null)
                return;

            this.id = source.id;
            this.name = source.name;
            this.description = source.description;
            this.ownerId = source.ownerId;
            this.gender = source.gender;
            this.region = source.region;
            this.source = source.source;
            this.styles = source.styles;
            this.tags = source.tags;
            this.types = source.types;
            this.extendInfo = source.extendInfo;
            this.likedCount = source.likedCount;
            this.selectedCount = source.selectedCount;
            this.@public = source.@public;
            this.userLiked = source.userLiked;
            this.createdAt = source.createdAt;
            this.updatedAt = source.updatedAt;
            this.versions = source.versions;
        }

        /// <summary>
        /// Search results carry fewer fields, so region, source, extendInfo, counts, userLiked and
        /// createdAt keep their base defaults here.
        /// </summary>
        public AvatarGridData(SearchAvatarResponse source) : base()
        {
            if (source == null)
                return;

            this.id = source.id;
            this.name = source.name;
            this.description = source.description;
            this.ownerId = source.ownerId;
            this.gender = source.gender;
            this.styles = source.styles;
            this.tags = source.tags;
            this.types = source.types;
            this.@public = source.@public;
            // The search value is turned into a DateTime through Convert.ToDateTime rather than
            // assigned directly.
            this.updatedAt = Convert.ToDateTime(source.updatedAt);

            if (source.versions != null)
            {
                // Each version is rebuilt keeping only id and thumbnailUrl; a null list leaves
                // versions at its base value.
                this.versions = new List<VersionResponse>(source.versions.Count);
                foreach (var version in source.versions)
                {
                    this.versions.Add(new VersionResponse
                    {
                        id = version.id,
                        thumbnailUrl = version.thumbnailUrl
                    });
                }
            }
        }

        public AvatarGridData Clone()
        {
            // MemberwiseClone is shallow, so reference-typed fields such as lists still point at
            // the same objects as the original.
            var clone = (AvatarGridData)MemberwiseClone();
            // The copied listener is cleared first, so resetting the copy's selection does not
            // reach the original's listener.
            clone.selectedChanged = null;
            // With no listener attached, this resets the copy to unselected without raising any
            // callback.
            clone.Selected = false;

            return clone;
        }
    }
}
