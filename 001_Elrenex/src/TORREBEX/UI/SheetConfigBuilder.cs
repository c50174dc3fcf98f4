/*
 * Fills in a SheetConfig through chained calls: every With method writes one property onto the
 * single config instance the builder holds and returns the builder itself, and Build hands back
 * that same instance.
 */
using UnityEngine;

namespace TORREBEX.UI
{
    public class SheetConfigBuilder
    {
        /// <summary>
        /// The one config all setters write to; it is never replaced after construction, so calling
        /// a setter twice simply overwrites the earlier value.
        /// </summary>
        private SheetConfig config;

        /// <summary>
        /// Passing an existing config edits it in place rather than starting fresh; null or no
        /// argument creates a new SheetConfig.
        /// </summary>
        public SheetConfigBuilder(SheetConfig config = null)
        {
            this.config = config ?? new SheetConfig();
        }

        public SheetConfigBuilder WithID(string id)
        {
            config.ID = id;
            return this;
        }

        public SheetConfigBuilder WithPosition(Vector3 position)
        {
            config.Position = position;
            return this;
        }

        public SheetConfigBuilder WithScale(Vector3 scale)
        {
            config.Scale = scale;
            return this;
        }

        public SheetConfigBuilder WithInitialState(UIState state)
        {
            config.InitialState = state;
            return this;
        }

        public SheetConfigBuilder WithVisibility(bool isVisible)
        {
            config.IsVisible = isVisible;
            return this;
        }

        public SheetConfigBuilder WithEnabled(bool isEnabled)
        {
            config.IsEnabled = isEnabled;
            return this;
        }

        public SheetConfigBuilder WithBackgroundColor(Color color)
        {
            config.BackgroundColor = color;
            return this;
        }

        public SheetConfigBuilder WithData(object data)
        {
            config.Data = data;
            return this;
        }

        public SheetConfigBuilder WithTitle(string title)
        {
            config.Title = title;
            return this;
        }

        public SheetConfigBuilder WithSize(Vector2 size)
        {
            config.Size = size;
            return this;
        }

        public SheetConfigBuilder WithParent(Transform parent)
        {
            config.Parent = parent;
            return this;
        }

        /// <summary>
        /// Returns the held object, not a copy, so With calls made after Build still change the
        /// config already returned.
        /// </summary>
        public SheetConfig Build() => config;
    }
}
