namespace Elrenex._App.Shared.InteractionSystem
{
    using Fusion;
    using UnityEngine;

    /// <summary>
    /// The hand's networked input position, its render interpolation and the visual's rest
    /// position after a drop.
    /// </summary>
    public partial class HandTool
    {
        [Networked, HideInInspector]
        Vector3 _handInputPosition { get; set; }
        Vector3 _inputPositionInterpolator;
        Vector3 _droppedVisualLocalPosition;
    }
}
