/*
 * Panel settings (a header text, optional dimensions and a draggable flag) on top of the shared UI
 * config, together with a fluent builder for them. Each With method sets one field on the wrapped
 * config and returns the builder, so calls can be chained. Build returns that same instance.
 */
using UnityEngine;

namespace TORREBEX.UI
{
    
    public class PanelConfig : UIConfig
    {
        public string HeaderText { get; set; }
        /// <summary>
        /// Null means no size was given; WithDimensions stores a concrete value.
        /// </summary>
        public Vector2? Dimensions { get; set; }
        public bool IsDraggable { get; set; }
        
        /// <summary>
        /// The builder edits this instance in place rather than a copy, so its With calls change
        /// this config directly.
        /// </summary>
        public PanelConfigBuilder GetBuilder()
        {
            return new PanelConfigBuilder(this);
        }
    }
    
    public class PanelConfigBuilder
    {
        private PanelConfig config;
        
        /// <summary>
        /// When no config is passed, a new empty PanelConfig is created.
        /// </summary>
        public PanelConfigBuilder(PanelConfig config = null)
        {
            this.config = config ?? new PanelConfig();
        }
        
        public PanelConfigBuilder WithID(string id)
        {
            config.ID = id;
            return this;
        }
        
        public PanelConfigBuilder WithPosition(Vector3 position)
        {
            config.Position = position;
            return this;
        }
        
        public PanelConfigBuilder WithScale(Vector3 scale)
        {
            config.Scale = scale;
            return this;
        }
        
        public PanelConfigBuilder WithInitialState(UIState state)
        {
            config.InitialState = state;
            return this;
        }
        
        public PanelConfigBuilder WithVisibility(bool isVisible)
        {
            config.IsVisible = isVisible;
            return this;
        }
        
        public PanelConfigBuilder WithEnabled(bool isEnabled)
        {
            config.IsEnabled = isEnabled;
            return this;
        }
        
        public PanelConfigBuilder WithBackgroundColor(Color color)
        {
            config.BackgroundColor = color;
            return this;
        }
        
        public PanelConfigBuilder WithData(object data)
        {
            config.Data = data;
            return this;
        }

        public PanelConfigBuilder WithHeaderText(string headerText)
        {
            config.HeaderText = headerText;
            return this;
        }
        
        public PanelConfigBuilder WithDimensions(Vector2 dimensions)
        {
            config.Dimensions = dimensions;
            return this;
        }
        
        public PanelConfigBuilder WithDraggable(bool isDraggable)
        {
            config.IsDraggable = isDraggable;
            return this;
        }
        
        /// <summary>
        /// Does no validation or copying; the builder keeps its reference, so later With calls
        /// still change the returned config.
        /// </summary>
        public PanelConfig Build()
        {
            return config;
        }
    }
}
