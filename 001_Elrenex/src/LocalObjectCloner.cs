/*
 * A button adds local objects in batches of 100 through the scene's LocalObjectManager and keeps a
 * running total shown in the input field; at startup it also logs the rendering threading mode.
 */
using System.Collections;
using Elrenex.Core.Ioc;
using Elrenex.Core.Log;
using Elrenex.Shared.LocalObject;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

[Injectable(Elrenex.Core.Ioc.Scope.CLIENT_ROOT)]
public class LocalObjectCloner : MonoBehaviour
{
    [SerializeField] private TMP_InputField _tmpStaticObjectIndex;
    [SerializeField] private Button _btnAdd;

    private LocalObjectManager _localObjectManager;
    private int _totalObject;
    
    private void Awake()
    {
        _btnAdd.onClick.AddListener(Add100Object);
    }
    
    private IEnumerator Start()
    {
        // Waits one second after Start begins before reading and logging the threading mode.
        yield return new WaitForSeconds(1);
        var currentRenderingMode = SystemInfo.renderingThreadingMode;
        LogHelper.Log("[XR] Graphics Jobs Mode " + currentRenderingMode.ToString());
    }


    private void Add100Object()
    {
        var totalObject = 100;

        if (_localObjectManager == null)
            _localObjectManager = FindAnyObjectByType<LocalObjectManager>();

        _localObjectManager.SpawnLocalObject(totalObject);
        _totalObject += totalObject;
        // Shows the running total, e.g. 300 after three clicks, without raising the field's
        // value-changed listeners.
        _tmpStaticObjectIndex.SetTextWithoutNotify(_totalObject.ToString());
    }
}
