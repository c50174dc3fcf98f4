/*
 * A pickup in the world: when a collider named "Player" enters its trigger, it passes its item
 * information to the manager and destroys itself.
 */
using UnityEngine;

namespace UltimateRadialMenuExample.CharacterInventory2D
{
    public class WorldItem : MonoBehaviour
    {
        public CharacterInventoryGameManager myManager;
        public CharacterInventoryGameManager.ItemInformation myInformation;

        public void OnTriggerEnter2D(Collider2D collision)
        {
            if (collision.name == "Player")
            {
                myManager.PickupItem(myInformation);
                Destroy(gameObject);
            }
        }
    }
}
