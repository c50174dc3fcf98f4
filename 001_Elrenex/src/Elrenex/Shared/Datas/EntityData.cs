using System;
using Newtonsoft.Json.Linq;

namespace Elrenex.Shared.Datas
{
    /// <summary>One object of a world layout: its id, name, parent, the resource of its visual and its components (raw JSON, "$type" names the kind).</summary>
    [Serializable]
    public class EntityData
    {
        public string Id;
        public string Name;
        public string Type;
        public string ParentId;
        public bool IsGroup;
        public ResourceData Resource;
        public JObject[] Components;

        public SceneObject ToSceneObject()
        {
            return new SceneObject { id = Id, name = Name, parentId = ParentId, resource = Resource, components = Components };
        }
    }
}
