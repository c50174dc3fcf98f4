/*
 * Defines a fixed-size network struct holding a player's account id, name, avatar id, avatar
 * thumbnail, avatar model and online flag, with every field at an explicit byte offset so Fusion
 * can replicate it as one 1568-byte block. It can be rebuilt from JSON through a custom converter,
 * and a factory returns fixed sample values.
 */
using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Elrenex.Shared.JsonConverters;
using Fusion;

namespace Elrenex.Core.Fusion.Player.Info
{
    [Serializable]
    [StructLayout(LayoutKind.Explicit, Size = 1568)]
    [JsonConverter(typeof(FusionNetworkedDataConverter<NetPlayerProfileSyncData>))]
    public struct NetPlayerProfileSyncData : INetworkStruct
    {
        [FieldOffset(0)]
        public long account_id;
            
        [FieldOffset(8)]
        public NetworkString<_128> name;

        /// <summary>
        /// Each string field spans 516 bytes, the gap between consecutive offsets (8 to 524, 532 to
        /// 1048, 1048 to 1564); changing one offset without moving the next makes fields overlap.
        /// </summary>
        [FieldOffset(524)]
        public long avatar_id;
        
        [FieldOffset(532)]
        public NetworkString<_128> avatar_thumbnail;

        [FieldOffset(1048)]
        public NetworkString<_128> avatar_model; 
        
        /// <summary>
        /// The online flag takes the last 4 bytes, 1564 to 1568, of the declared Size.
        /// </summary>
        [FieldOffset(1564)]
        public NetworkBool online;
        
        public static NetPlayerProfileSyncData GetDumpData()
        {
            return new NetPlayerProfileSyncData()
            {
                account_id = 3,
                name = "tenant@demo.example",
                avatar_id = 8,
                avatar_thumbnail = "https://api.readyplayer.me/v1/avatars/66698ea622f78f074aa7d1e4.png",
                avatar_model = "https://models.readyplayer.me/66698ea622f78f074aa7d1e4.glb",
                online = true
            };
        }
        
        public static NetPlayerProfileSyncData GetDataFromJson(string jsonData)
        {   
            // Null or empty input returns a default struct (zero ids, online false) and never
            // reaches the deserializer.
            if (string.IsNullOrEmpty(jsonData)) return new NetPlayerProfileSyncData();
            
            return JsonConvert.DeserializeObject<NetPlayerProfileSyncData>(jsonData);
        }
    }
}
