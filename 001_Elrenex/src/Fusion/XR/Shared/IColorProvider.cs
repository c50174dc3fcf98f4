using UnityEngine;

namespace Fusion.XR.Shared {



    /// <summary>
    /// To get color from the <see cref="StereoStickCaseCassetteHandler"/> attached
    /// </summary>
    public interface IColorProvider
    {
        /// <summary>
        /// Both get and set are public, so any holder can change the color.
        /// </summary>
        Color CurrentColor { get; set; } 
    }
    
}
