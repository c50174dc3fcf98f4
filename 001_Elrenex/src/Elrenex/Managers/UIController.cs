using UnityEngine;

namespace Elrenex.Managers
{
    /// <summary>
    /// Base for UI components. Subclasses must implement Setup for their initial data, even if it
    /// is left empty.
    /// </summary>
    public abstract class UIController : MonoBehaviour
    {
        /// <summary>
        /// Khởi tạo dữ liệu ban đầu cho component.
        /// </summary>
        public abstract void Setup();
    }
}
