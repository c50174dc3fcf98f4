using System;
using Elrenex.Core.Ioc;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.UI;


[Injectable(Scope.CLIENT_ROOT)]
public class ReticleManager : MonoBehaviour
{
    [Header("Core Dependencies")]
    [SerializeField] private XRRayInteractor rayInteractor; // Kéo Ray Interactor (bên tay hoặc head) vào đây

    [Header("Player Input Actions")]
    [SerializeField] private InputActionReference selectAction; // Hành động Click/Select (ví dụ: LeftHand/Trigger)
    [SerializeField] private InputActionReference lookAction;   // Hành động Di chuyển chuột/Nhìn (ví dụ: Mouse/position)

    [Header("UI Components")]
    [SerializeField] private Image reticleImage;
    [Header("Reticle States")]
    [SerializeField] private Sprite defaultSprite;
    [SerializeField] private Sprite hoverSprite;

    [Header("Control Mode")]
    [SerializeField] private ControlMode startingMode = ControlMode.MouseCursor; // Chế độ khởi đầu

    [Header("Reticle Position")]
    [SerializeField] private Vector2 hoverPosition = new Vector2(11.27f, -13.5f); // Vị trí khi hover (giữ thẳng với con trỏ)
    [SerializeField] private Vector2 defaultPosition = Vector2.zero; // Vị trí mặc định (trung tâm)

    // Khóa tag của Local Player để bỏ qua
    private const string INPUT_PLAYER_TAG = "LocalPlayer";

    // Event system cho External Listeners (OnHover/OnSelect callbacks)
    public event Action<GameObject> OnTargetHoverEntered;
    public event Action<GameObject> OnTargetHoverExited;
    public event Action<GameObject> OnTargetSelected;

    public enum ControlMode { Reticle, MouseCursor }
    private ControlMode _currentMode;
    private GameObject currentHoveredTarget = null;
    private RectTransform reticleRectTransform;

    public ControlMode currentMode => _currentMode;

    private void Awake()
    {
        // 1. Kiểm tra dependencies
        if (rayInteractor == null)
        {
            Debug.LogError("[Reticle] CHƯA GÁN XRRayInteractor!");
        }
        // 2. Lấy RectTransform để thao tác vị trí
        if (reticleImage != null)
        {
            reticleRectTransform = reticleImage.GetComponent<RectTransform>();
            if (reticleRectTransform == null)
            {
                Debug.LogWarning("[Reticle] reticleImage không có RectTransform!");
            }
        }
    }

    /// <summary>
    /// Start runs after Awake, so the RectTransform is resolved before the starting mode positions
    /// the reticle.
    /// </summary>
    private void Start()
    {
        SetControlMode(startingMode, true);
    }

    private void OnEnable()
    {
        // Subscribe to Ray Interactor events
        if (rayInteractor != null)
        {
            rayInteractor.hoverEntered.AddListener(On3DHoverEntered);
            rayInteractor.hoverExited.AddListener(On3DHoverExited);
            rayInteractor.uiHoverEntered.AddListener(OnUIHoverEntered);
            rayInteractor.uiHoverExited.AddListener(OnUIHoverExited);
        }
        // Subscribe to selection input
        if (selectAction != null)
        {
            selectAction.action.Enable();
            // The action is enabled here but never disabled in OnDisable; only the handler is
            // removed.
            selectAction.action.performed += HandleSelectAction;
        }
    }
    private void OnDisable()
    {
        // Unsubscribe from events
        if (rayInteractor != null)
        {
            rayInteractor.hoverEntered.RemoveListener(On3DHoverEntered);
            rayInteractor.hoverExited.RemoveListener(On3DHoverExited);
            rayInteractor.uiHoverEntered.RemoveListener(OnUIHoverEntered);
            rayInteractor.uiHoverExited.RemoveListener(OnUIHoverExited);
        }

        if (selectAction != null)
        {
            // Removing the handler keeps a disabled component from receiving selects and from
            // being subscribed twice on re-enable.
            selectAction.action.performed -= HandleSelectAction;
        }
    }

    // Helper để đặt vị trí của Reticle
    private void SetReticlePosition(Vector2 position)
    {
        if (reticleRectTransform != null)
        {
            reticleRectTransform.anchoredPosition = position;
        }
    }

    // Helper để reset Reticle về vị trí trung tâm
    private void ResetReticlePosition()
    {
        SetReticlePosition(defaultPosition);
    }

    // Helper để di chuyển Reticle đến vị trí hover (giữ thẳng với con trỏ)
    private void MoveReticleToHoverPosition()
    {
        SetReticlePosition(hoverPosition);
    }

    // Helper để hiển thị Reticle
    private void ShowReticle()
    {
        if (reticleImage != null)
        {
            reticleImage.gameObject.SetActive(true);
        }
    }

    // Helper để ẩn Reticle
    private void HideReticle()
    {
        if (reticleImage != null)
        {
            reticleImage.gameObject.SetActive(false);
        }
    }
    /// <summary>
    /// Toggling goes through SetControlMode without force, so it always applies the opposite mode.
    /// </summary>
    public void ToggleControlMode()
    {
        // Simple toggle between two modes
        ControlMode newMode = _currentMode == ControlMode.Reticle
                              ? ControlMode.MouseCursor
                              : ControlMode.Reticle;

        SetControlMode(newMode, false);
    }
    public void SetControlMode(ControlMode newMode, bool force = false)
    {
        // With force false, asking for the mode already active does nothing, so Start passes true
        // to apply the starting mode even when it equals the enum default.
        if (!force && _currentMode == newMode) return;

        _currentMode = newMode;

        // Lấy LineVisual (bên tay) để bật/tắt tia laser khi ở chế độ Chuột
        var lineVisual = rayInteractor ? rayInteractor.GetComponent<XRInteractorLineVisual>() : null;

        // Check for null before accessing singleton
        if (HardwareComponentReferences.Instance != null)
        {
            // The camera is locked in mouse-cursor mode and free in reticle mode; this is skipped
            // when the singleton is absent.
            HardwareComponentReferences.Instance.lockCameraPlayer = (_currentMode != ControlMode.Reticle);
        }
        if (_currentMode == ControlMode.Reticle)
        {
            // === CHẾ ĐỘ RETICLE (FPS) ===

            // 1. Khóa con trỏ mặc định và ẩn nó (thường dùng để FPS Gaze Control)
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            // 2. Đảm bảo Look Action (Head Tracking) được kích hoạt
            if (lookAction != null) lookAction.action.Enable();

            // 3. Kích hoạt Ray Interactor để ray theo hướng đầu/camera
            // Always enable to allow 3D object interactions (door unlocking, etc.)
            if (rayInteractor != null) rayInteractor.enabled = true;

            // 4. Đảm bảo Laser bên tay được bật (để visualize ray)
            if (lineVisual != null) lineVisual.enabled = true;

            // 5. Hiển thị Reticle và reset vị trí
            ShowReticle();
            // Reticle mode always starts from the centre position regardless of the last hover
            // offset.
            ResetReticlePosition();
        }
        else // ControlMode.MouseCursor
        {
            // === CHẾ ĐỘ MOUSE CURSOR ===

            // 1. Mở khóa Cursor và hiển thị
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            // 2. Tắt Look Action (Head Tracking) 
            if (lookAction != null) lookAction.action.Disable();

            // 3. Tắt Ray Interactor (3D Ray) TẠM THỜI khi dùng chuột
            // Mouse mode chỉ dùng UI events, 3D interactions tự động disable
            if (rayInteractor != null) rayInteractor.enabled = false;

            // 4. Tắt Laser bên tay
            if (lineVisual != null) lineVisual.enabled = false;

            // 5. Ẩn Reticle
            HideReticle();

            // 6. Clear hover target để reset state
            currentHoveredTarget = null;
        }
    }


    // --- Event Handlers (Thay đổi trạng thái Reticle Graphic) ---

    // 1. Ray Interactor Hover: nhận hover 3D từ XRRayInteractor
    private void On3DHoverEntered(HoverEnterEventArgs args)
    {
        SetNewTarget(args.interactableObject.transform.gameObject);
    }

    private void On3DHoverExited(HoverExitEventArgs args)
    {
        ClearTarget(args.interactableObject.transform.gameObject);
    }

    // 2. UI Hover: nhận hover UI từ XRRayInteractor (Canvas UI)
    private void OnUIHoverEntered(UIHoverEventArgs args)
    {
        SetNewTarget(args.uiObject);
    }

    private void OnUIHoverExited(UIHoverEventArgs args)
    {
        ClearTarget(args.uiObject);
    }

    // --- Xử lý tập trung cho Hover ---

    private void SetNewTarget(GameObject newTarget)
    {
        // Chỉ cập nhật nếu target thay đổi và không phải player
        if (currentHoveredTarget != newTarget && !newTarget.CompareTag(INPUT_PLAYER_TAG))
        {
            // Trigger Exit Event cho target cũ
            if (currentHoveredTarget != null)
            {
                // The old target gets its exit event before the new one is assigned, so listeners
                // always see exit-then-enter when hover moves directly between targets.
                OnTargetHoverExited?.Invoke(currentHoveredTarget);
            }
            // Cập nhật target mới
            currentHoveredTarget = newTarget;

            // Cập nhật giao diện
            ChangeReticleState(hoverSprite);

            // Di chuyển Reticle theo mode
            if (_currentMode == ControlMode.MouseCursor)
            {
                // Mouse mode: Move reticle to the hover offset position
                MoveReticleToHoverPosition();
            }
            else
            {
                // Reticle mode (FPS): Always reset to center
                ResetReticlePosition();
            }

            // Trigger Enter Event cho target mới
            OnTargetHoverEntered?.Invoke(currentHoveredTarget);
        }
    }

    private void ClearTarget(GameObject exitedTarget)
    {
        // Nếu object đang hover bị rời đi, thì reset ngay
        if (currentHoveredTarget == exitedTarget)
        {
            // Trigger Exit Event cho target
            OnTargetHoverExited?.Invoke(currentHoveredTarget);
            currentHoveredTarget = null;

            // Cập nhật giao diện reset
            ChangeReticleState(defaultSprite);
            ResetReticlePosition(); // Luôn reset về trung tâm khi rời đi
        }
    }

    // 3. Input Actions: Xử lý Click/Select (chỉ ở chế độ Reticle)
    private void HandleSelectAction(InputAction.CallbackContext context)
    {
        // Performed can fire for non-button values, so anything not read as pressed is dropped.
        if (!context.ReadValueAsButton()) return;

        switch (_currentMode)
        {
            case ControlMode.Reticle:
                GameObject target = currentHoveredTarget;
                if (target == null)
                {
                    TryHandleClick(out GameObject hitObject);
                    target = hitObject;
                }

                if (target != null)
                {
                    OnTargetSelected?.Invoke(target);
                }

                break;

            // Mouse mode selects nothing here; the ray interactor is disabled in that mode.
            case ControlMode.MouseCursor:
                break;
        }
    }

    private bool TryHandleClick(out GameObject hitObject)
    {
        hitObject = null;
        if (rayInteractor == null) return false;

        // Check 3D hit first
        if (rayInteractor.TryGetCurrentRaycast(
            out RaycastHit? hit3D,
            out int _,
            out RaycastResult? uiResult,
            out int __,
            out bool _))
        {
            // Priority 1 - Try hit3D FIRST (3D objects like doors, NPCs, etc.)
            if (hit3D.HasValue && hit3D.Value.collider?.gameObject != null)
            {
                hitObject = hit3D.Value.collider.gameObject;
                return true;
            }

            // Priority 2 - Fallback to UI only if no 3D hit
            if (uiResult.HasValue && uiResult.Value.gameObject != null)
            {
                hitObject = uiResult.Value.gameObject;
                return true;
            }
        }

        return false;
    }

    // --- Hàm Tiện ích thay đổi trạng thái Reticle Graphic ---

    private void ChangeReticleState(Sprite newSprite)
    {
        if (reticleImage != null && newSprite != null)
        {
            reticleImage.sprite = newSprite;
        }
    }
}
