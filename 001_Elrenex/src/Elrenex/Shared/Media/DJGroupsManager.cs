/*
 * Keeps a two-level registry of ParentSyncObjectController instances: the outer key is a group
 * type string and the inner key is a group id. OnReceivedMessage uses this registry to send
 * incoming group commands to the matching controller. Every lookup, including GetGroups,
 * RemoveGroup, GetGroupById and OnReceivedMessage, creates an empty inner dictionary when the
 * group type is unknown, so reading a type also registers it. A command is matched by calling
 * ToString on its groupType and groupId, so those strings must equal the keys passed to AddGroup.
 */
using System.Collections.Generic;
using System.Linq;
using Elrenex.Core.Log;
using Elrenex.Features.Client.DJ;
using Elrenex.Features.Server.Sync.ChildComponent;
using Elrenex.Features.Server.Sync;
using UnityEngine;

namespace Elrenex.Shared.Media
{
    public class DJGroupsManager : MonoBehaviour
    {
        private Dictionary<string, Dictionary<string, ParentSyncObjectController>> _dicGroups = new Dictionary<string, Dictionary<string, ParentSyncObjectController>>();

        public void ClearGroups()
        {
            _dicGroups.Clear();
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so callers reach this only after TryGetValue
        /// has failed for groupType.
        /// </summary>
        private Dictionary<string, ParentSyncObjectController> AddGroupType(string groupType)
        {
            Dictionary<string, ParentSyncObjectController> listGroups = new Dictionary<string, ParentSyncObjectController>();
            _dicGroups.Add(groupType, listGroups);
            return listGroups;
        }
        public void AddGroup(string groupType, string keyGroup, ParentSyncObjectController group)
        {
            if (!_dicGroups.TryGetValue(groupType, out var value))
            {
                value = AddGroupType(groupType);
            }

            // A second AddGroup with the same key replaces the stored controller, so the last
            // registration wins.
            if (!value.TryGetValue(keyGroup, out var _))
            {
                value.Add(keyGroup, group);
            }
            else
            {
                value[keyGroup] = group;
            }
        }

        public List<ParentSyncObjectController> GetGroups(string groupType)
        {
            if (!_dicGroups.TryGetValue(groupType, out var value))
            {
                value = AddGroupType(groupType);
            }

            return value.Values.ToList();
        }

        public void RemoveGroup(string groupType, string id)
        {
            if (!_dicGroups.TryGetValue(groupType, out var value))
            {
                value = AddGroupType(groupType);
            }

            // An unknown id is only logged; nothing is thrown and the dictionary is unchanged.
            if (value.ContainsKey(id))
            {
                value.Remove(id);
            }
            else
            {
                LogHelper.LogError($"Not found group with ID [{id}] ");
            }
        }

        public bool GetGroupById(string groupType, string id)
        {
            if (!_dicGroups.TryGetValue(groupType, out var value))
            {
                value = AddGroupType(groupType);
            }

            // True only when the id is registered and the stored controller converts to true; the
            // index is read only after ContainsKey, so a missing id cannot throw.
            return value.ContainsKey(id) && value[id];
        }
        public void OnReceivedMessage(GroupCommand groupCommand)
        {
            if (!_dicGroups.TryGetValue(groupCommand.groupType.ToString(), out var value))
            {
                value = AddGroupType(groupCommand.groupType.ToString());
            }

            // Commands for ids that were never added are dropped without logging.
            if (value.ContainsKey(groupCommand.groupId.ToString()))
            {
                value[groupCommand.groupId.ToString()].OnOffComponents(groupCommand.groupType.ToString(), groupCommand.groupStatus);
            }
        }
    }
}
