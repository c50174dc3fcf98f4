/*
 * Each frame, enables exactly one of the two page buttons from the shared keyboard's shift state:
 * back when shifted, forward when not.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Elrenex._App.Features.CLIENT.TORREBEX_KEYBOARD.Scripts
{
    public class SymbolKeyboard : MonoBehaviour
    {
        [SerializeField]
        private Button m_PageBck;

        [SerializeField]
        private Button m_PageFwd;

        void Update()
        {
            m_PageBck.interactable = KeyboardScreen.Instance.IsShifted;
            m_PageFwd.interactable = !KeyboardScreen.Instance.IsShifted;
        }
    }
}
