/*
 * Turns named groups of scene objects on and off. Awake applies the serialized start flag to every
 * object in every group. Setting GameObjectStatus shows or hides all of them. Setting
 * GameObjectNames hides everything first, then activates only the objects of the groups whose name
 * matches.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RENLELOR.Features.MainMenu.Profiles
{
    public class GroupGameObjectController : MonoBehaviour
    {
        [Header("GameObject Groups")]
        [SerializeField] private List<GameObjectGroup> gameObjectGroups = new List<GameObjectGroup>();
        [SerializeField] private bool showAllGameObjectsOnStart = true;
        private string gameObjectGroup;
        private bool gameObjectStatus;
        
        public string GameObjectNames
        {
            get => gameObjectGroup;
            set
            {
                gameObjectGroup = value;
                // Each assignment reapplies the filter, even when the name is unchanged.
                ShowGameObjectsByName(value);
            }
        }

        public bool GameObjectStatus
        {
            get => gameObjectStatus;
            set
            {
                gameObjectStatus = value;
                DisplayAllGameObjects(value);
            }
        }

        private void Awake()
        {
            DisplayAllGameObjects(showAllGameObjectsOnStart);
        }

        private void ShowGameObjectsByName(string gameObjectsGroupName)
        {
            // Everything is hidden first, so only the matching groups end up visible; a name that
            // matches no group leaves every object hidden.
            DisplayAllGameObjects(false);
            foreach (var gameObjectGroup in gameObjectGroups)
            {
                // Every group with a matching name is shown, not just the first, and case is
                // ignored, so Lobby and lobby both match.
                if (gameObjectGroup.Name.Equals(gameObjectsGroupName, StringComparison.OrdinalIgnoreCase))
                {
                    foreach (var gameObject in gameObjectGroup.GameObjects)
                    {
                        // Empty slots in an inspector list are skipped, here and in
                        // DisplayAllGameObjects.
                        if (gameObject != null)
                        {
                            gameObject.SetActive(true);
                        }
                    }
                }
            }
        }

        private void DisplayAllGameObjects(bool isShow)
        {
            foreach (var gameObjectGroup in gameObjectGroups)
            {
                foreach (var gameObject in gameObjectGroup.GameObjects)
                {
                    if (gameObject != null)
                    {
                        gameObject.SetActive(isShow);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Serializable so that Unity shows each group's name and object list in the inspector.
    /// </summary>
    [Serializable]
    public class GameObjectGroup
    {
        public string Name;
        public List<GameObject> GameObjects;
    }
}
