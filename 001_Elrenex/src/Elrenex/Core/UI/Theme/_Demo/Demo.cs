/*
 * Lets UI buttons switch between two inspector-assigned themes by passing one to the shared
 * ThemeManager instance.
 */
using Elrenex.Core.UI.Theme.Runtime;
using Elrenex.Core.UI.Theme.Runtime.Data;
using UnityEngine;

namespace Elrenex.Core.UI.Theme._Demo
{
    public class Demo : MonoBehaviour
    {
        public ThemeData theme1;
        public ThemeData theme2;

        public void ChangeTheme1() => ThemeManager.Instance.ApplyTheme(theme1);
        public void ChangeTheme2() => ThemeManager.Instance.ApplyTheme(theme2);
    }
}
