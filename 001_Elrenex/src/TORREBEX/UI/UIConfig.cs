/*
 * Holds placement, state and payload settings for a UI element, plus a fluent builder that fills
 * them in. UIBase.ApplyConfig reads the position, rotation, scale and visibility from it; the
 * builder writes straight into one UIConfig instance, and Build returns that same object.
 */
using UnityEngine;

namespace TORREBEX.UI
{
    public class UIConfig
    {
        public string ID { get; set; }
        public Vector3 Position { get; set; }
        /// <summary>
        /// Defaults to identity because default(Quaternion) has every component zero, which is not
        /// a usable rotation.
        /// </summary>
        public Quaternion Rotation { get; set; } = Quaternion.identity;
        /// <summary>
        /// Defaults to one, visible and enabled, so a config built without WithScale, WithVisibility
        /// or WithEnabled leaves the element as it is drawn.
        /// </summary>
        public Vector3 Scale { get; set; } = Vector3.one;
        public UIState InitialState { get; set; }
        public bool IsVisible { get; set; } = true;
        public bool IsEnabled { get; set; } = true;
        public Color BackgroundColor { get; set; }
        public object Data { get; set; }

        /// <summary>
        /// The builder wraps this very instance, so its With calls change this config.
        /// </summary>
        public UIConfigBuilder GetBuilder() => new UIConfigBuilder(this);
    }

    public class UIConfigBuilder
    {
        /// <summary>
        /// Protected, so a derived builder can set further fields on the same object.
        /// </summary>
        protected UIConfig config;
        /// <summary>
        /// Null creates a new config; an existing one is edited in place.
        /// </summary>
        public UIConfigBuilder(UIConfig config = null)
        {
            this.config = config ?? new UIConfig();
        }

        public UIConfigBuilder WithID(string id)
        {
            config.ID = id;
            return this;
        }

        public UIConfigBuilder WithPosition(Vector3 position)
        {
            config.Position = position;
            return this;
        }

        public UIConfigBuilder WithRotation(Quaternion rotation)
        {
            config.Rotation = rotation;
            return this;
        }

        public UIConfigBuilder WithScale(Vector3 scale)
        {
            config.Scale = scale;
            return this;
        }

        public UIConfigBuilder WithInitialState(UIState state)
        {
            config.InitialState = state;
            return this;
        }

        public UIConfigBuilder WithVisibility(bool isVisible)
        {
            config.IsVisible = isVisible;
            return this;
        }

        public UIConfigBuilder WithEnabled(bool isEnabled)
        {
            config.IsEnabled = isEnabled;
            return this;
        }

        public UIConfigBuilder WithBackgroundColor(Color color)
        {
            config.BackgroundColor = color;
            return this;
        }

        public UIConfigBuilder WithData(object data)
        {
            config.Data = data;
            return this;
        }

        /// <summary>
        /// Returns the held instance, not a copy.
        /// </summary>
        public UIConfig Build() => config;
    }
}
