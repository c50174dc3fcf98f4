/*
 * Extends the element settings with window-only values (a title, optional size, parent transform,
 * style and a set of callbacks) and a builder for them. WindowConfigBuilder does not derive from
 * UIConfigBuilder; it repeats the base setters so every call returns WindowConfigBuilder and can
 * chain into the window-only ones. Like the base builder, it edits one WindowConfig, and Build
 * returns that instance.
 */
using UnityEngine;

namespace TORREBEX.UI
{
    /// <summary>
    /// Plain holder for three callbacks: OnInteract takes a bool argument, while OnShow and OnHide
    /// take none.
    /// </summary>
    public class WindowEvents
    {
        public System.Action OnShow { get; set; }
        public System.Action OnHide { get; set; }
        public System.Action<bool> OnInteract { get; set; }
    }

    public class WindowConfig : UIConfig
    {
        public string Title { get; set; }
        /// <summary>
        /// Nullable so an unset size stays distinct from a zero size; WithSize always stores a
        /// value.
        /// </summary>
        public Vector2? Size { get; set; }
        public Transform Parent { get; set; }
        public WindowStyle Style { get; set; }
        /// <summary>
        /// Starts as an empty WindowEvents so single callbacks can be assigned without a null
        /// check; WithEvents replaces the whole object, and passing null there leaves Events null.
        /// </summary>
        public WindowEvents Events { get; set; } = new WindowEvents();

        /// <summary>
        /// Hides UIConfig.GetBuilder rather than overriding it: when called through a UIConfig
        /// reference, the base method runs and returns a UIConfigBuilder.
        /// </summary>
        public WindowConfigBuilder GetBuilder() => new WindowConfigBuilder(this);
    }

    public class WindowConfigBuilder
    {
        private WindowConfig config;
        public WindowConfigBuilder(WindowConfig config = null)
        {
            this.config = config ?? new WindowConfig();
        }

        public WindowConfigBuilder WithID(string id)
        {
            config.ID = id;
            return this;
        }

        public WindowConfigBuilder WithPosition(Vector3 position)
        {
            config.Position = position;
            return this;
        }

        public WindowConfigBuilder WithRotation(Quaternion rotation)
        {
            config.Rotation = rotation;
            return this;
        }

        public WindowConfigBuilder WithScale(Vector3 scale)
        {
            config.Scale = scale;
            return this;
        }

        public WindowConfigBuilder WithInitialState(UIState state)
        {
            config.InitialState = state;
            return this;
        }

        public WindowConfigBuilder WithVisibility(bool isVisible)
        {
            config.IsVisible = isVisible;
            return this;
        }

        public WindowConfigBuilder WithEnabled(bool isEnabled)
        {
            config.IsEnabled = isEnabled;
            return this;
        }

        public WindowConfigBuilder WithBackgroundColor(Color color)
        {
            config.BackgroundColor = color;
            return this;
        }

        public WindowConfigBuilder WithData(object data)
        {
            config.Data = data;
            return this;
        }

        public WindowConfigBuilder WithTitle(string title)
        {
            config.Title = title;
            return this;
        }

        public WindowConfigBuilder WithSize(Vector2 size)
        {
            config.Size = size;
            return this;
        }

        public WindowConfigBuilder WithParent(Transform parent)
        {
            config.Parent = parent;
            return this;
        }

        public WindowConfigBuilder WithStyle(WindowStyle style)
        {
            config.Style = style;
            return this;
        }

        public WindowConfigBuilder WithEvents(WindowEvents events)
        {
            config.Events = events;
            return this;
        }

        /// <summary>
        /// Returns the held WindowConfig itself, so later setter calls still affect it.
        /// </summary>
        public WindowConfig Build() => config;
    }
}
