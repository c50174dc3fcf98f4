/*
 * Stores stream sync components by string id; GetStreamObjectById returns null for unknown ids,
 * while a null id makes TryGetValue throw ArgumentNullException.
 */
using Elrenex.Features.Server.Sync.ChildComponent;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using System.Runtime;
namespace Elrenex.Features.Client.Managers
{
    public class StreamsProjectorManager
    {

        public Dictionary<string, StreamComponentNetworkSync> dicStreamObject = new();
        public StreamComponentNetworkSync GetStreamObjectById(string id)
        {
            if (dicStreamObject.TryGetValue(id, out var obj))
            {
                return obj;
            }
            else
            {
                return null;
            }
        }

    }
}
