/*
 * Serializable gains and an integration cap for configuring a PID controller.
 */
using System;

[Serializable]
public struct PIDSettings
{
    public float proportionalGain;
    public float integralGain;
    public float derivativeGain;
    public float maxIntegrationMagnitude;
}
