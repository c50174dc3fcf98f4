using Fusion;
using UnityEngine;

namespace Elrenex._App.Features.SERVER.SETUP_SERVER.Scripts
{
	/// <summary>
	/// Add to the same GameObject as NetworkRunner (required via RequireComponent).
	/// </summary>
	[DisallowMultipleComponent]
	[RequireComponent(typeof(NetworkRunner))]
	[ScriptHelp(BackColor = ScriptHeaderBackColor.Sand)]
	public class RunnerAOIGizmos : SimulationBehaviour
	{
	}
}
