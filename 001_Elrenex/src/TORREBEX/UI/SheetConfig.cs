/*
 * Sheet settings (a title, an optional size and a parent transform) on top of the shared UI
 * config, with GetBuilder wrapping this instance in a SheetConfigBuilder.
 */
using UnityEngine;

namespace TORREBEX.UI
{
    public class SheetConfig : UIConfig
    {
        public string Title { get; set; }
        public Vector2? Size { get; set; }
        public Transform Parent { get; set; }
        
        public SheetConfigBuilder GetBuilder()
        {
            return new SheetConfigBuilder(this);
        }
    }
}
