using UnityEngine;

namespace Elrenex.Core.GameState
{
    /// <summary>
    /// What a queued addressable spawn produced; GameObjectID is the download job id.
    /// </summary>
    public class AddressableSpawnResult
    {
        public string CatalogAlias;
        public string Key;
        public int GameObjectID;
        public bool IsSuccess;
        public GameObject GoVisual;

        public bool IsSuccessMatch(int gameObjectId) => IsSuccess && GameObjectID == gameObjectId;
    }
}
