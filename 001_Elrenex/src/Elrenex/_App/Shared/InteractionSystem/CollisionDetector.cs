/*
 * Declares a Fusion simulation behaviour with no members of its own.
 */
using Fusion;
using UnityEngine;

namespace Elrenex._App.Shared.InteractionSystem
{
	public class CollisionDetector : SimulationBehaviour
	{
	}
}
