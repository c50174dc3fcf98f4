using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Elrenex.Features.Server.Sync.Data
{
    /// <summary>
    /// The default play/stop commands of a component's resources, read from the component JSON: one entry per item of
    /// the array under arrayKey, named by the item's resourceKey field, with its "inPlayMessages" and "inStopMessages".
    /// </summary>
    [Serializable]
    public class DefaultCommandTriggerData
    {
        public List<DefaultCommandData> ListDefaultCommandData = new List<DefaultCommandData>();

        public DefaultCommandTriggerData()
        {
        }

        public DefaultCommandTriggerData(JObject componentRawData, string resourceKey, string arrayKey)
        {
            if (componentRawData?[arrayKey] is not JArray items) return;
            foreach (var item in items.OfType<JObject>())
            {
                ListDefaultCommandData.Add(new DefaultCommandData
                {
                    ResourceName = item.Value<string>(resourceKey),
                    InPlayMessages = Messages(item, "inPlayMessages"),
                    InStopMessages = Messages(item, "inStopMessages")
                });
            }
        }

        private static List<string> Messages(JObject item, string key)
        {
            return item[key] is JArray messages ? messages.Select(m => m.ToString()).ToList() : new List<string>();
        }
    }
}
