/*
 * Declares a MonoBehaviour with no fields or methods.
 */
using Unity;
using UnityEngine;

namespace Elrenex.Shared.Statistic.Object
{
    public class ObjectStatisticManager : MonoBehaviour
    {
        
    }
}
