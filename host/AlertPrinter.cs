using System;
using System.ComponentModel;
using System.Linq;
using UnityEngine;

namespace Elrenex.Host
{
    /// <summary>
    /// The host's part on an alert prefab (the screen and popups whose texts its bindings show): each time the alert
    /// is shown, or its bound title or message change while it shows, prints a line with them, as the screen shows them.
    /// </summary>
    public sealed class AlertPrinter : MonoBehaviour
    {
        string _printed;

        void OnEnable() => _printed = null;

        void LateUpdate()
        {
            var alert = GetComponents<UnityEngine.Component>().FirstOrDefault(c => c is INotifyPropertyChanged);
            if (alert == null) return;
            var texts = new[] { "Title", "Message" }.Select(p => alert.GetType().GetProperty(p)?.GetValue(alert) as string).Where(t => !string.IsNullOrEmpty(t));
            var line = $"[host] shown: {alert.GetType().Name}: {string.Join(" - ", texts)}";
            if (line == _printed) return;
            _printed = line;
            Console.WriteLine(line);
        }
    }
}
