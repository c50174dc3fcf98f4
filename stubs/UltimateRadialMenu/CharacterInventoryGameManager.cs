// Stand-in for Ultimate Radial Menu's 2D inventory example game manager: the items picked up.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UltimateRadialMenuExample.CharacterInventory2D
{
    public class CharacterInventoryGameManager : MonoBehaviour
    {
        [Serializable]
        public class ItemInformation
        {
            public string itemName;
            public Sprite icon;
        }

        public List<ItemInformation> Inventory { get; } = new List<ItemInformation>();

        public void PickupItem(ItemInformation itemInformation) => Inventory.Add(itemInformation);
    }
}
