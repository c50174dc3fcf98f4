/*
 * Returns the collider array assigned in the Inspector; GetCollisions hands back that same array.
 */
using UnityEngine;
using Fusion;

namespace Elrenex._App.Shared.InteractionSystem
{
	public class CollisionCollector : MonoBehaviour
	{
		[SerializeField] Collider[] ListColliders;

		public Collider[] 	GetCollisions()
		{
			return ListColliders;
		}
	}
}
