using UnityEngine;

namespace Elrenex.Core.UI.Theme.Runtime.Data
{
    /// <summary>
    /// A UI theme asset that ThemeManager can apply.
    /// </summary>
    public class ThemeData : ScriptableObject
    {
    }
}
