/*
 * Shows the available Fusion sessions in a popup placed in front of the XR camera. While enabled
 * it listens to SubClientRunner's static room-list event and first draws the cached latest list.
 * Each update destroys the old rows and creates one row per session. Picking a row starts the
 * client in that room, and closing destroys the popup.
 */
using Elrenex.Core.Fusion.Runner;
using Elrenex.Core.Ioc;
using Elrenex.Managers;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.UI;
using VContainer;
using Fusion;
using Elrenex.Features.Client.Runner;
using System.Collections.Generic;

[Injectable(Elrenex.Core.Ioc.Scope.CLIENT_ROOT)]
public class RoomSelectPopupManager : UIController
{
    [SerializeField] private UISelectRoomItem uiSelectRoomItemPrefab;
    [SerializeField] private Transform _parentInit;
    [SerializeField] private Button _btnClosePopup;
    [Inject] private ClientRunner _clientRunner;
    private List<UISelectRoomItem> _tempListSelectRoomItem = new List<UISelectRoomItem>();
    private UISelectRoomItem _uiSelectRoomItem;
    private Transform _cameraTransform;

    public override void Setup()
    {
        
    }
    
    private void Start()
    {
        XROrigin xrOrigin = FindObjectOfType<XROrigin>();
        // Needs an XROrigin in the scene; the popup is positioned from its camera.
        _cameraTransform = xrOrigin.Camera.transform; 
        DisplayUIFacingCamera(gameObject, 2);
        _btnClosePopup.onClick.AddListener(OnClickClosePopup);
    }

    private void OnClickClosePopup()
    {
        ClosePopup();
    }

    private void OnEnable()
    {
        SubClientRunner.OnListSessionInfoRoom += OnReceiveListSessionInfoRoom;
        // Replays the cached list so the rows appear at once instead of waiting for the next
        // event.
        OnReceiveListSessionInfoRoom(SubClientRunner.listLatestRoomInfo);
    }

    private void OnReceiveListSessionInfoRoom(List<SessionInfo> listRoom)
    {
        foreach (UISelectRoomItem item in _tempListSelectRoomItem)
        {
            try
            {
                Destroy(item.gameObject);
            }
            catch (System.Exception)
            {
            }
        }
        _tempListSelectRoomItem.Clear();

        for (int i = 0; i < listRoom.Count; i++)
        {
            // This field only ever keeps the last row created; the list is what tracks every row
            // for later cleanup.
            _uiSelectRoomItem = Instantiate(uiSelectRoomItemPrefab, _parentInit);
            _uiSelectRoomItem.SetData(listRoom[i], OnClickSelectRoom);
            _tempListSelectRoomItem.Add(_uiSelectRoomItem);
        }
    }
    
    private void OnClickSelectRoom(string roomName)
    {
        _clientRunner.StartClient(roomName, true);
    }
    
    public void DisplayUIFacingCamera(GameObject targetObject, float distance)
    {
        float dist = distance;
        // For example, a camera at (0,1.6,0) pitched down with forward (0,-0.5,0.87) and distance
        // 2 gives (0,0.6,1.73). The lines below then reset y to the camera's 1.6 and keep only the
        // yaw, so the popup stays upright at eye height.
        Vector3 displayPosition = _cameraTransform.position + _cameraTransform.forward * dist;

        targetObject.transform.position = displayPosition;
        targetObject.transform.rotation = Quaternion.Euler(0, _cameraTransform.eulerAngles.y, 0);
        Vector3 difference = targetObject.transform.position;
        targetObject.transform.position = new Vector3(difference.x, _cameraTransform.position.y, difference.z);
    }

    private void OnDisable()
    {
        // Mirrors OnEnable so the static event stops calling a disabled or destroyed popup.
        SubClientRunner.OnListSessionInfoRoom -= OnReceiveListSessionInfoRoom;
    }
    
    public void ClosePopup()
    {
        // Destroying the object also runs OnDisable, which removes the event subscription.
        Destroy(gameObject);
    }
}
