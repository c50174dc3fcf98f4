/*
 * Holds avatar preferences in private fields serialized by Unity and Json.NET, exposed through
 * properties that write via SettingsBase's Set. The JSON keys are the field names, underscores
 * included.
 */
using Newtonsoft.Json;
using UnityEngine;

namespace Elrenex.Core.Settings.Avatar
{
    /// <summary>
    /// The user's avatar display, interaction and culling preferences.
    /// </summary>
    public class AvatarSettings : SettingsBase<AvatarSettings>
    {
        [SerializeField, JsonProperty] private bool _showName = true;
        [SerializeField, JsonProperty] private float _fontSizeName = 1f;
        [SerializeField, JsonProperty] private bool _avatarGesture = true;
        [SerializeField, JsonProperty] private bool _scale;
        [SerializeField, JsonProperty] private bool _useAvatarInteractions = true;
        /// <summary>
        /// Defaults to Everyone; Json.NET writes an enum as its number by default, so reordering
        /// AvatarInteractionPermission changes what saved values mean.
        /// </summary>
        [SerializeField, JsonProperty] private AvatarInteractionPermission _allowed = AvatarInteractionPermission.Everyone;
        [SerializeField, JsonProperty] private bool _useAvatarCulling;
        /// <summary>
        /// Defaults to 20f and is kept even while UseAvatarCulling is off, which is its default.
        /// </summary>
        [SerializeField, JsonProperty] private float _cullingDistance = 20f;
        [SerializeField, JsonProperty] private bool _alwaysShowFriendAvatars = true;

        public bool ShowName { get => _showName; set => Set(ref _showName, value); }
        public float FontSizeName { get => _fontSizeName; set => Set(ref _fontSizeName, value); }
        public bool AvatarGesture { get => _avatarGesture; set => Set(ref _avatarGesture, value); }
        public bool Scale { get => _scale; set => Set(ref _scale, value); }
        public bool UseAvatarInteractions { get => _useAvatarInteractions; set => Set(ref _useAvatarInteractions, value); }
        public AvatarInteractionPermission Allowed { get => _allowed; set => Set(ref _allowed, value); }
        public bool UseAvatarCulling { get => _useAvatarCulling; set => Set(ref _useAvatarCulling, value); }
        public float CullingDistance { get => _cullingDistance; set => Set(ref _cullingDistance, value); }
        public bool AlwaysShowFriendAvatars { get => _alwaysShowFriendAvatars; set => Set(ref _alwaysShowFriendAvatars, value); }
    }
}
