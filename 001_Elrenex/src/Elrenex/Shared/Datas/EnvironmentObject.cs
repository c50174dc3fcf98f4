using System;

namespace Elrenex.Shared.Datas
{
    /// <summary>A networked environment of a world layout, as its controller knows it: its id.</summary>
    [Serializable]
    public class EnvironmentObject
    {
        public string id;
    }
}
