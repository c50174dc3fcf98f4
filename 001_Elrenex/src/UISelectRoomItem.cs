/*
 * One row in the room list: SetData shows a session's name and stores a callback, and clicking the
 * button passes the displayed name back to that callback.
 */
using Fusion;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UISelectRoomItem : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _txtRoomName;
    [SerializeField] private Button _btnSelectRoom; 
    private Action<string> OnClick;
    
    private void Start()
    {
        _btnSelectRoom.onClick.AddListener(OnClickSelectRoom);
    }

    private void OnClickSelectRoom()
    {
        // Passes the label text, which is the session name set by SetData; before SetData the
        // callback is null and clicks do nothing.
        OnClick?.Invoke(_txtRoomName.text);
    }

    public void SetData(SessionInfo roomInfo, Action<string> onClick)
    {
        OnClick = onClick;
        _txtRoomName.text = roomInfo.Name;
    }
}
