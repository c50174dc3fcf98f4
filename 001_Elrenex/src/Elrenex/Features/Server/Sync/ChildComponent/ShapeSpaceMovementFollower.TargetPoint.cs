using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    public partial class ShapeSpaceMovementFollower
    {
        /// <summary>The point inside the shape the object is moving to.</summary>
        private Vector3 _randomPoint;
    }
}
