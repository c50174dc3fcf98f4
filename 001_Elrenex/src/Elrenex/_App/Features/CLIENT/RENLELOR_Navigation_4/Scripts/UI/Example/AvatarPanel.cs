using UnityEngine;
using UnityEngine.UI;

using TORREBEX.UI.Components;

namespace Elrenex._App.Features.CLIENT.RENLELOR_Navigation_4.Scripts.UI.Example
{
    /// <summary>
    /// Example panel with no behaviour of its own beyond Panel.
    /// </summary>
    public class AvatarPanel : Panel
    {
        // Start is called before the first frame update
        void Start()
        {
      
        }

        // Update is called once per frame
        void Update()
        {
      
        }
    }
}
