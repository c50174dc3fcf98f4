using UnityEngine;
using UnityEngine.InputSystem;
namespace UltimateRadialMenuExample.CharacterInventory2D
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class PlayerController : MonoBehaviour
    {
        Rigidbody2D myRigidbody;
        SpriteRenderer mySpriteRenderer;

        public float speed = 10f;
        // Start is called before the first frame update
        void Start()
        {
            myRigidbody = GetComponent<Rigidbody2D>();
            mySpriteRenderer = GetComponent<SpriteRenderer>();

        }

        void FixedUpdate()
        {
            Vector2 input = Vector2.zero;
            Keyboard keys = InputSystem.GetDevice<Keyboard>();

            // When both keys of an axis are held, A beats D and S beats W, so each axis is always
            // -1, 0 or 1.
            input.x = keys.aKey.isPressed ? -1 : keys.dKey.isPressed ? 1 : 0;
            input.y = keys.sKey.isPressed ? -1 : keys.wKey.isPressed ? 1 : 0;

            // Facing changes only on horizontal input, so the sprite keeps its last facing while
            // idle or moving vertically.
            if (Mathf.Abs(input.x) > 0)
            {
                mySpriteRenderer.flipX = Mathf.Sign(input.x) == -1;
            }
            // Scaled by fixedDeltaTime, so speed is world units per second: speed 10 with D
            // held aims 10 units right each second.
            Vector3 position = Camera.main.WorldToViewportPoint(myRigidbody.position + (input * speed * Time.fixedDeltaTime));

            // Viewport margins keep the player inside the camera view.
            position.x = Mathf.Clamp(position.x, 0.05f, 0.95f);
            position.y = Mathf.Clamp(position.y, 0.1f, 0.9f);
            myRigidbody.MovePosition(Camera.main.ViewportToWorldPoint(position));
        }
    }
}
