using System;
using Elrenex.Core.UI.Theme.Runtime.Data;

namespace Elrenex.Core.UI.Theme.Runtime
{
    /// <summary>
    /// Holds the applied theme and tells listeners when it changes.
    /// </summary>
    public class ThemeManager
    {
        private static ThemeManager _instance;
        public static ThemeManager Instance => _instance ??= new ThemeManager();

        public ThemeData CurrentTheme { get; private set; }
        public event Action<ThemeData> OnThemeChanged;

        public void ApplyTheme(ThemeData theme)
        {
            CurrentTheme = theme;
            OnThemeChanged?.Invoke(theme);
        }
    }
}
