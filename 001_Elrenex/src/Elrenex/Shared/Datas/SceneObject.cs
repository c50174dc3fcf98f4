using System;
using Newtonsoft.Json.Linq;

namespace Elrenex.Shared.Datas
{
    /// <summary>A layout entity as the spawners build it: ids, name, the resource of its visual and its raw components.</summary>
    [Serializable]
    public class SceneObject
    {
        public string id;
        public string name;
        public string parentId;
        public ResourceData resource;
        public JObject[] components;
    }
}
