/*
 * Holds a registry of portal network objects keyed by network id, plus a non-serialized reference
 * to the room settings controller. Portals are added and removed by id. ClearAllData empties the
 * registry and leaves the room controller reference as it is.
 */
using System.Collections.Generic;
using Elrenex.Features.Server.Sync;
using Elrenex.Features.Server.Sync.ChildComponent;
using Unity;
using UnityEngine;

namespace Elrenex.Shared.Manager
{
    public class InGameDataManager : MonoBehaviour
    {
        #region Portal

        public Dictionary<string, PortalSyncObjectNetwork> dicPortalData = new Dictionary<string, PortalSyncObjectNetwork>();

        #endregion

        #region RoomSyncController

        [System.NonSerialized] 
        public RoomSettingsController RoomSettingsController;

        #endregion
        
        #region Portal

        public void RemovePortalNetObject(string networkId)
        {
            // The guard turns removing an id that was never added into a silent no-op.
            if(this.dicPortalData.ContainsKey(networkId)){
                this.dicPortalData.Remove(networkId);
            }
        }

        #endregion

        #region RoomSyncController
        
        public void GetInstanceRooSettingController()
        {
            
        }

        #endregion
        
        #region Portal
        
        public void AddPortalNetObject(string networkId, PortalSyncObjectNetwork portal)
        {
            // Dictionary.Add throws on a networkId that is already present, so an existing entry
            // must be removed before the same id is added again.
            this.dicPortalData.Add(networkId, portal);
        }

        #endregion

        #region MyRegion

        public void ClearAllData()
        {
            this.dicPortalData.Clear();
        }

        #endregion
    }
}
