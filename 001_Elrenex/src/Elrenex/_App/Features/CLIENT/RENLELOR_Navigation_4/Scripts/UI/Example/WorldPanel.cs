/*
 * Declares a Panel subclass that adds no members of its own.
 */
using UnityEngine;
using UnityEngine.UI;

using TORREBEX.UI.Components;

namespace Elrenex._App.Features.CLIENT.RENLELOR_Navigation_4.Scripts.UI.Example
{
    public class WorldPanel : Panel
    {
    }
}
