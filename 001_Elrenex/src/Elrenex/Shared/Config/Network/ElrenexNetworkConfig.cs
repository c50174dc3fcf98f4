/*
 * A ScriptableObject asset holding the environment, service URLs, Fusion connection options and
 * API helper defaults. Writing its fields at runtime changes the one in-memory asset that every
 * holder of the reference shares.
 */
using System;
using Elrenex.Core.ElrenexApiSdk;
using UnityEngine;

namespace Elrenex.Shared.Config.Network
{
    [Serializable]
    [CreateAssetMenu(fileName = "ElrenexNetworkConfig", menuName = "ElrenexConfig/CreateNewConfig")]
    public class ElrenexNetworkConfig : ScriptableObject
    {
        public Env Env;
        public string JsonRpcURL;
        public string VersionInfoURL;
        public bool DebugEnabled = true;
        
        public FusionConfigInfo FusionConfigInfo;
        public ApiHelperConfig ApiHelperConfig;

        public string worldDefaultId;
    }

    /// <summary>
    /// Connection options read by the network code; isSelectServer and worldId are written at
    /// runtime by the server picker and the session input field.
    /// </summary>
    [Serializable]
    public class FusionConfigInfo
    {
        public bool isCustomConfig;
        [Header("ClIENT_ONLY")]
        [Tooltip("Connect to local server ")] 
        public bool isDirectFromMyServer;
        public bool isSelectServer;
        public bool isUserHome;
        public string LobbyName;
        public string worldId;
        public string templateId;
    }

    /// <summary>
    /// Default request settings for the API helper, filled in the asset inspector.
    /// </summary>
    [Serializable]
    public class ApiHelperConfig
    {
        public int Default_Request_TimeOut;
        public string Default_Creator;
        public string Default_Api_Key;
        public string Default_Client_Id;
        public string Default_Secret_Key;
        public string Default_X_unity_token;
    }
}
