/*
 * An empty MonoBehaviour with no fields or methods, so attaching it adds only its type to a
 * GameObject.
 */
using UnityEngine;

namespace Elrenex.GPUInstancing
{
    public sealed class GPUInstancingIgnore : MonoBehaviour
    {
    }
}
