using System;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>The shape and size of the area an outbound message is broadcast in.</summary>
    [Serializable]
    public class Shape
    {
        public string shapeType;
        public float scale;
    }
}
