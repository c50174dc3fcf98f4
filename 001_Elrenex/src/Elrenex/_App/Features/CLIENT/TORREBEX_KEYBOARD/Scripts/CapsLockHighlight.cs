/*
 * Shows its highlight image only while the parent KeyboardScreen reports caps lock on, checking
 * the state every frame. With no KeyboardScreen above it, the image stays disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts
{
    public class CapsLockHighlight : MonoBehaviour
    {
        [SerializeField]
        private Image m_Highlight;

        private KeyboardScreen _keyboardManager;

        void Start()
        {
            // Looked up once in Start, so a KeyboardScreen added above this object later is not
            // found.
            _keyboardManager = GetComponentInParent<KeyboardScreen>();
            UpdateState();
        }

        void Update()
        {
            UpdateState();
        }

        private void UpdateState()
        {
            bool capsLockOn = false;

            if (_keyboardManager != null)
            {
                capsLockOn = _keyboardManager.IsCapsLocked;
            }

            // เปิด/ปิดตัว Highlight object ตามสถานะ CapsLock
            if (m_Highlight != null)
            {
                m_Highlight.enabled = capsLockOn;
            }

        }
    }
}
