/*
 * Holds the state of a three-axis PID controller between calls. UpdateCommand adds a proportional
 * term, a clamped integral term and a derivative term, and it stores the running integral and the
 * last error for the next call. Reset clears that stored state, so the next update has no
 * derivative term.
 */
using System;
using UnityEngine;
using LogHelper = Elrenex.Core.Log.LogHelper;

[Serializable]
public partial struct PIDState
{
    public PIDSettings pidSettings;
    public Vector3 errorIntegration;
    public Vector3 lastError;
    public bool derivateInitialized;

    public Vector3 UpdateCommand(Vector3 error, float dt, bool ignoreIntegration = false)
    {
        Vector3 proportional = pidSettings.proportionalGain * error;
        Vector3 integral = Vector3.zero;
        if (!ignoreIntegration)
        {
            Vector3 integration = errorIntegration + dt * error;
            // The running integral is capped by magnitude. For example, with
            // maxIntegrationMagnitude 2, an accumulated (3,0,0) is stored as (2,0,0). When
            // ignoreIntegration is set, the stored integral is left unchanged and the integral
            // term is zero.
            errorIntegration = Vector3.ClampMagnitude(integration, pidSettings.maxIntegrationMagnitude);
            integral = pidSettings.integralGain * errorIntegration;
        }

        Vector3 derivative = Vector3.zero;
        // The first call after creation or Reset has no real previous error. Skipping the
        // derivative there avoids a jump computed against a zero lastError.
        if (derivateInitialized)
        {
            Vector3 errorRate = (error - lastError) / dt;
            derivative = pidSettings.derivativeGain * errorRate;
        }

        lastError = error;
        derivateInitialized = true;
        return proportional + integral + derivative;
    }

    public void Reset()
    {
        LogHelper.LogError("Reset");
        lastError = Vector3.zero;
        derivateInitialized = false;
        errorIntegration = Vector3.zero;
    }
}
