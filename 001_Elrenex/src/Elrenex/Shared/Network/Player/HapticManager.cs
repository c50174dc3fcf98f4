/*
 * Holds a registry of HardwareHand instances, which add and remove themselves, and routes haptic
 * requests to them. A request for one side goes to the first registered hand whose side matches
 * and is dropped when none matches; the broadcast and game-event variants pulse every hand. The UI
 * and game-event helpers only forward, with their own default durations.
 */
using System.Collections.Generic;
using Elrenex.Shared.Network.Player.HandInteraction;
using UnityEngine;
using VContainer;

namespace Elrenex.Shared.Network.Player;

public class HapticManager : MonoBehaviour
{
    /// <summary>
    /// Registration refuses duplicates, so a broadcast pulses each hand at most once.
    /// </summary>
    private readonly List<HardwareHand> _hands = new List<HardwareHand>();

    public void RegisterHand(HardwareHand hand)
    {
        if (!_hands.Contains(hand))
        {
            _hands.Add(hand);
        }
    }

    public void UnregisterHand(HardwareHand hand)
    {
        if (_hands.Contains(hand))
        {
            _hands.Remove(hand);
        }
    }

    public void SendHapticImpulse(Fusion.XR.Shared.Rig.RigPart side, float amplitude, float duration = 0.015f,
        uint channel = 0)
    {
        var hand = _hands.Find(h => h.side == side);
        if (hand != null)
        {
            hand.SendHapticImpulse(amplitude, duration, channel);
        }
    }

    public void SendHapticImpulseAll(float amplitude, float duration = 0.015f, uint channel = 0)
    {
        foreach (var hand in _hands)
        {
            hand.SendHapticImpulse(amplitude, duration, channel);
        }
    }

    public void SendHapticBuffer(Fusion.XR.Shared.Rig.RigPart side, byte[] buffer, uint channel = 0)
    {
        var hand = _hands.Find(h => h.side == side);
        if (hand != null)
        {
            hand.SendHapticBuffer(buffer, channel);
        }
    }

    public void PlayUIHaptic(Fusion.XR.Shared.Rig.RigPart side, float amplitude, float duration = 0.015f)
    {
        SendHapticImpulse(side, amplitude, duration);
    }

    public void PlayGameEventHaptic(float amplitude = 0.3f, float duration = 0.02f)
    {
        SendHapticImpulseAll(amplitude, duration);
    }
    
    /// <summary>
    /// Returns the live list, not a copy, so changes made by callers alter the registry.
    /// </summary>
    public List<HardwareHand> GetHardwareHands()
    {
        return _hands;
    }
}
