/*
 * A serializable scene object paired with its catalog path, plus a separate Android catalog path.
 */
using Elrenex.Shared.Datas;
using System;

namespace Elrenex.Shared.LocalObject
{
    [Serializable]
    public class LocalObjectSyncData
    {
        public SceneObject Data;
        public string CatalogPath;
        public string CatalogPathAndroid;
    }
}
