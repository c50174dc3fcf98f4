/*
 * Holds an inspector-assigned reference to a player's DJController.
 */
using Elrenex.Shared.VContainer;
using UnityEngine;

public class PlayerRemoteData : MonoBehaviour
{
    [SerializeField] public DJController djController;
}
