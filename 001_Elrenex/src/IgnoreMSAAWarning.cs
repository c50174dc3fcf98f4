/*
 * Adds a Unity log callback while the component is enabled and removes it on disable; the callback
 * returns early on one specific multisampling message.
 */
using UnityEngine;
using System;

public class IgnoreMSAAWarning : MonoBehaviour
{
    void OnEnable()
    {
        Application.logMessageReceived += OnLog;
    }

    void OnDisable()
    {
        Application.logMessageReceived -= OnLog;
    }

    void OnLog(string condition, string stackTrace, LogType type)
    {
        if (condition.Contains("non-multisampled texture being bound to a multisampled sampler"))
        {
            return; // ignore it!
        }
    }
}
