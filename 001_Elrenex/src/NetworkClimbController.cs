using UnityEngine;

using Fusion;

/// <summary>
/// Has no networked state; Start and Update do nothing.
/// </summary>
public class NetworkClimbController: NetworkBehaviour
{
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {

    }
}
