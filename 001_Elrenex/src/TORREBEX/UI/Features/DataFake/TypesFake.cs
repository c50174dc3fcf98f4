/*
 * Data shapes for avatars and world templates, with fields matching the names of an external
 * record format. Nullable members let a value be absent rather than defaulted. Avatar also carries
 * a local selection flag that raises an event when it changes.
 */
using System;
using System.Collections.Generic;

namespace TORREBEX.UI.Features.DataFake{
    /// <summary>
    /// Wraps the avatar list in an object whose single field is named "avatars", so an array can be
    /// handled as a field of a containing object.
    /// </summary>
    [Serializable]
    public class AvatarDataWrapper
    {
        public TypesFake.Avatar[] avatars;
    }
    public class TypesFake
    {
        [Serializable]
        public class WorldTemplate
        {
            /// <summary>
            /// Nullable, so an unset flag differs from false.
            /// </summary>
            public bool? actived { get; set; }
            public DateTime? createdAt { get; set; }
            public string description { get; set; }
            public string fileUrl { get; set; }
            public string id { get; set; }
            public int? limitUser { get; set; }
            public string name { get; set; }
            public int? ownerId { get; set; }
            public int? projectId { get; set; }
            public List<string> tags { get; set; }
            public string thumbnailUrl { get; set; }
            public DateTime? updatedAt { get; set; }
            public string worldType { get; set; }
        }
        [Serializable]
        public class Avatar
        {
            /// <summary>
            /// Subscribers receive the new selection state; only the Selected setter raises it.
            /// </summary>
            public event SelectedChangedDelegate SelectedChanged;
            public delegate void SelectedChangedDelegate(bool selected);
            private bool _selected;
            public bool? actived { get; set; }
            public string avatarType { get; set; }
            public DateTime? createdAt { get; set; }
            public string description { get; set; }

            public List<int> favoriteUsers { get; set; }
            public string fileUrl { get; set; }
            public int? gender { get; set; }
            public int? id { get; set; }
            public bool? isDefault { get; set; }
            public bool? isFree { get; set; }
            public string name { get; set; }
            public int? price { get; set; }
            public int? ratePoint { get; set; }
            public string thumbnailUrl { get; set; }
            public DateTime? updatedAt { get; set; }
            public int? userId { get; set; }
            public bool Selected
            {
                get => _selected;
                // The event fires only on a real change, so setting the same value twice notifies
                // once.
                set
                {
                    if (_selected != value)
                    {
                        _selected = value;
                        SelectedChanged?.Invoke(_selected);
                    }
                }
            }
        }
    }
}
