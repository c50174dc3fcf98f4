// Stand-in for UnityEngine.Avatar: a plain asset.
namespace UnityEngine
{
    public class Avatar : Object
    {
        public bool isValid { get; set; } = true;
        public bool isHuman { get; set; } = true;
    }
}
