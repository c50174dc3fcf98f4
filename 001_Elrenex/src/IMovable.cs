/*
 * Contract for anything that can be told to stop moving.
 */
using UnityEngine;

public interface IMovable
{
    void Stop();
}
