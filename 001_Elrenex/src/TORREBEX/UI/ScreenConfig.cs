/*
 * Screen settings, which add a screen name to the shared UI config, together with a fluent
 * builder. Each With method sets one field and returns the builder, and Build hands back the
 * wrapped instance.
 */
using UnityEngine;

namespace TORREBEX.UI
{
    public class ScreenConfig : UIConfig
    {
        public string ScreenName { get; set; }
        
        /// <summary>
        /// Wraps this instance, so the builder's changes apply to it directly.
        /// </summary>
        public ScreenConfigBuilder GetBuilder()
        {
            return new ScreenConfigBuilder(this);
        }
    }
    
    public class ScreenConfigBuilder
    {
        private ScreenConfig config;
        
        /// <summary>
        /// A null config starts from a new ScreenConfig.
        /// </summary>
        public ScreenConfigBuilder(ScreenConfig config = null)
        {
            this.config = config ?? new ScreenConfig();
        }
        
        public ScreenConfigBuilder WithID(string id)
        {
            config.ID = id;
            return this;
        }
        
        public ScreenConfigBuilder WithPosition(Vector3 position)
        {
            config.Position = position;
            return this;
        }
        
        public ScreenConfigBuilder WithScale(Vector3 scale)
        {
            config.Scale = scale;
            return this;
        }
        
        public ScreenConfigBuilder WithInitialState(UIState state)
        {
            config.InitialState = state;
            return this;
        }
        
        public ScreenConfigBuilder WithVisibility(bool isVisible)
        {
            config.IsVisible = isVisible;
            return this;
        }
        
        public ScreenConfigBuilder WithEnabled(bool isEnabled)
        {
            config.IsEnabled = isEnabled;
            return this;
        }
        
        public ScreenConfigBuilder WithBackgroundColor(Color color)
        {
            config.BackgroundColor = color;
            return this;
        }
        
        public ScreenConfigBuilder WithData(object data)
        {
            config.Data = data;
            return this;
        }
        
        public ScreenConfigBuilder WithScreenName(string screenName)
        {
            config.ScreenName = screenName;
            return this;
        }
        
        /// <summary>
        /// Returns the same object the builder has been changing, not a copy.
        /// </summary>
        public ScreenConfig Build()
        {
            return config;
        }
    }
}
