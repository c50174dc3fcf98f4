using UnityEngine;

namespace Elrenex._App.Shared.HANDLE_NETWORK_PLAYER_LOGIC.NewPlayerController.Runtime.Scripts
{
    /// <summary>
    /// Controller để test các animation từ MMO Freemium Human Pack
    /// 
    /// CÀI ĐẶT:
    /// 1. Gắn component này vào Character GameObject (có Animator, Rigidbody, Capsule Collider)
    /// 2. Gán fpsCamera (Camera cho FPS view)
    /// 3. Camera sẽ được đặt ở vị trí 10cm phía trước head joint
    /// 
    /// CONTROLS:
    /// - WASD: Di chuyển (Forward, Backward, Left, Right)
    /// - Mouse: Xoay camera (quét lên/xuống, trái/phải)
    /// - Shift: Sprint (tăng tốc)
    /// - C: Crouch (ngồi)
    /// - Space: Jump (nhảy)
    /// - Q: Strafe Mode (di chuyển kiểu strafe)
    /// - F: Fly Mode (bay)
    /// - G: Swim Mode (bơi)
    /// - Escape: Lock/Unlock cursor
    /// </summary>
    public class AnimationTestController : MonoBehaviour
    {
        /// <summary>
        /// Test rig only: reads legacy Input directly each frame and drives a Rigidbody, so it
        /// needs no networking or DI setup.
        /// </summary>
        [Header("References")]
        [SerializeField] private Animator animator;
        [SerializeField] private Rigidbody rb;
        [SerializeField] private Camera fpsCamera; // Camera cho FPS view

        [Header("Input Settings")]
        [SerializeField] private float moveSpeed = 5f;
        [SerializeField] private float sprintSpeed = 10f;
        
        [Header("Mouse Look Settings")]
        [SerializeField] private float mouseSensitivity = 2f;
        [SerializeField] private float maxLookUpAngle = 90f; // Max góc quét lên
        [SerializeField] private float maxLookDownAngle = 90f; // Max góc quét xuống
        [SerializeField] private Vector3 cameraOffsetFromHead = new Vector3(0, 0, 0.1f); // Offset 10cm forward từ head
        
        [Header("Jump Settings")]
        [SerializeField] private float jumpForce = 5f;

        [Header("Fly Settings")]
        [SerializeField] private float flySpeed = 8f;
        [SerializeField] private float flyUpSpeed = 5f;
        [SerializeField] private float flyDownSpeed = 5f;

        [Header("Ground Check")]
        [SerializeField] private float groundDistance = 0.1f;
        [SerializeField] private LayerMask groundLayer;

        // Animation parameter hashes (tối ưu performance)
        private int forwardHash = Animator.StringToHash("Forward");
        private int turnHash = Animator.StringToHash("Turn");
        private int rightHash = Animator.StringToHash("Right");
        private int jumpHash = Animator.StringToHash("Jump");
        private int jumpLegHash = Animator.StringToHash("JumpLeg");
        private int isStrafingHash = Animator.StringToHash("IsStrafing");
        private int onGroundHash = Animator.StringToHash("OnGround");
        private int crouchHash = Animator.StringToHash("Crouch");
        private int flyHash = Animator.StringToHash("Fly");
        private int swimHash = Animator.StringToHash("Swim");

        // Private variables
        private bool isGrounded = true;
        private bool isStrafing = false;
        private bool isCrouching = false;
        private bool isFlying = false;
        private bool isSwimming = false;
        
        // Camera control variables
        private float cameraPitch = 0f; // Góc quét lên/xuống (X-axis)
        private float cameraYaw = 0f; // Góc xoay trái/phải (Y-axis)
        private Vector3 moveDirection;
        
        // Head bone tracking
        private Transform headBone; // Head joint trong Animator

        /// <summary>
        /// Missing references are filled from this object or its children; any that stay null
        /// simply disable the matching feature instead of throwing.
        /// </summary>
        void Start()
        {
            // Tự động tìm components nếu chưa gán
            if (animator == null)
            {
                animator = GetComponent<Animator>();
            }
            
            if (rb == null)
            {
                rb = GetComponent<Rigidbody>();
            }

            if (fpsCamera == null)
            {
                fpsCamera = GetComponentInChildren<Camera>();
            }

            // Tìm head bone trong Animator
            if (animator != null)
            {
                // Only humanoid rigs return a head bone here; generic rigs give null and the
                // camera then keeps its own position.
                headBone = animator.GetBoneTransform(HumanBodyBones.Head);
                if (headBone == null)
                {
                    Debug.LogWarning("Head bone not found in Animator! Camera sẽ không được cập nhật vị trí.");
                }
            }

            // Cấu hình Rigidbody để không bị fall lộn xộn
            if (rb != null)
            {
                // Freezing all rotation stops physics from tipping the capsule over; rotation is
                // set only by HandleMouseLook through transform.rotation.
                rb.constraints = RigidbodyConstraints.FreezeRotation;
            }

            // Lock cursor cho mouse control giống FPS game
            Cursor.lockState = CursorLockMode.Locked;
        }

        /// <summary>
        /// FPS Camera phải follow Head joint trước khi render frame
        /// LateUpdate được gọi sau Animator animation, nên head position đã update
        /// </summary>
        void LateUpdate()
        {
            // Update camera position theo head bone + offset
            if (fpsCamera != null && headBone != null)
            {
                // The offset is rotated by the character's rotation, so the 10 cm always points the
                // way the character faces.
                fpsCamera.transform.position = headBone.position + transform.rotation * cameraOffsetFromHead;
            }
        }

        void Update()
        {
            // Mouse look runs before HandleInput so the move direction below uses this frame's
            // rotation.
            HandleMouseLook();
            HandleInput();
            UpdateAnimationParameters();
        }

        void FixedUpdate()
        {
            // Gravity and the ground flag are updated before velocity is written, so a mode switch
            // takes effect in the same physics step.
            HandlePhysics();

            // Apply movement
            if (rb != null)
            {
                // In fly or swim mode the whole velocity, Y included, is replaced; walking keeps
                // rb.velocity.y so gravity and jumps are not cancelled each step.
                if (isFlying || isSwimming)
                {
                    // Chế độ bay/bơi - di chuyển tự do theo hướng camera
                    rb.velocity = moveDirection;
                }
                else
                {
                    // Chế độ bình thường - giữ Y velocity (gravity)
                    rb.velocity = new Vector3(moveDirection.x, rb.velocity.y, moveDirection.z);
                }
            }
        }

        /// <summary>
        /// Xử lý mouse movement cho FPS camera control
        /// </summary>
        private void HandleMouseLook()
        {
            float mouseX = Input.GetAxis("Mouse X") * mouseSensitivity;
            float mouseY = Input.GetAxis("Mouse Y") * mouseSensitivity;

            // Cập nhật yaw (xoay trái/phải) - Y-axis
            cameraYaw += mouseX;
            
            // Cập nhật pitch (quét lên/xuống) - X-axis, với giới hạn góc
            cameraPitch -= mouseY;
            // Negative pitch looks up, so the lower bound is -maxLookUpAngle; with both limits at
            // 90 the camera can reach straight up or down.
            cameraPitch = Mathf.Clamp(cameraPitch, -maxLookUpAngle, maxLookDownAngle);

            Quaternion iGetThis;
            if (isFlying)
            {
                // While flying the body takes the pitch too, so transform.forward tilts with the
                // view.
                iGetThis = Quaternion.Euler(cameraPitch, cameraYaw, 0f);
                transform.rotation = iGetThis; // Character rotation for fly
                
                if (fpsCamera != null)
                {
                    fpsCamera.transform.rotation = Quaternion.Euler(cameraPitch, cameraYaw, 0f);
                }
            }
            else
            {
                // Walking keeps the body upright by yaw only; pitch reaches the camera alone, so
                // ground movement stays horizontal.
                iGetThis = Quaternion.Euler(0f, cameraYaw, 0f);
                transform.rotation = iGetThis; // Character model rotation (chỉ Y axis)
                
                if (fpsCamera != null)
                {
                    fpsCamera.transform.rotation = Quaternion.Euler(cameraPitch, cameraYaw, 0f);
                }
            }
            
            // Toggle cursor lock với Escape key
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Cursor.lockState = Cursor.lockState == CursorLockMode.Locked ? CursorLockMode.None : CursorLockMode.Locked;
            }
        }

        /// <summary>
        /// Xử lý input từ keyboard và mouse
        /// </summary>
        private void HandleInput()
        {
            float horizontal = Input.GetAxis("Horizontal"); // A/D hoặc Left/Right
            float vertical = Input.GetAxis("Vertical"); // W/S hoặc Up/Down
            bool isSprinting = Input.GetKey(KeyCode.LeftShift);

            // Crouch toggle
            if (Input.GetKeyDown(KeyCode.C))
            {
                // Toggles flip on key-down, so holding the key changes nothing after the first
                // frame; fly and swim can both be on at once.
                isCrouching = !isCrouching;
            }

            // Strafe mode toggle
            if (Input.GetKeyDown(KeyCode.Q))
            {
                isStrafing = !isStrafing;
            }

            // Fly toggle
            if (Input.GetKeyDown(KeyCode.F))
            {
                isFlying = !isFlying;
            }

            // Swim toggle
            if (Input.GetKeyDown(KeyCode.G))
            {
                isSwimming = !isSwimming;
            }

            // Tính toán hướng di chuyển based on camera rotation
            if (isFlying)
            {
                // FPS Fly Mode - di chuyển theo hướng CAMERA (cả trái/phải/xoay)
                // Hướng dựa trên camera forward để bay giống FPS game
                Vector3 flyForward = fpsCamera != null ? fpsCamera.transform.forward : transform.forward;
                Vector3 flyRight = fpsCamera != null ? fpsCamera.transform.right : transform.right;
                
                // Normalized so diagonal input is not faster; with no input, normalized returns
                // zero and the character hovers.
                Vector3 direction = (flyForward * vertical + flyRight * horizontal).normalized;
                float currentSpeed = flySpeed;
                moveDirection = direction * currentSpeed;

                // Fly up/down dưới cao/thấp
                if (Input.GetKey(KeyCode.Space))
                {
                    // Space wins over LeftControl when both are held; vertical speed is added
                    // after normalizing, so forward plus up runs faster than flySpeed alone.
                    moveDirection += Vector3.up * flyUpSpeed;
                }
                else if (Input.GetKey(KeyCode.LeftControl))
                {
                    moveDirection += Vector3.down * flyDownSpeed;
                }
            }
            else
            {
                // Normal mode - use Space for jump, no movement up/down
                if (Input.GetKeyDown(KeyCode.Space) && isGrounded && !isCrouching && !isSwimming)
                {
                    if (rb != null)
                    {
                        // Reset Y velocity and apply jump force for more consistent jumping
                        rb.velocity = new Vector3(rb.velocity.x, 0, rb.velocity.z);
                        rb.AddForce(Vector3.up * jumpForce, ForceMode.Impulse);
                    }
                    // Cleared at once so a second press cannot jump again before the next
                    // FixedUpdate ground check runs.
                    isGrounded = false;
                }

                // Cho non-flying mode
                Vector3 groundDirection = (transform.forward * vertical + transform.right * horizontal).normalized;
                float groundSpeed = isSprinting ? sprintSpeed : moveSpeed;

                // Slow down when crouching
                if (isCrouching)
                {
                    // Crouch applies after sprint: 10 * 0.2 = 2 when sprinting, 5 * 0.2 = 1 when
                    // walking.
                    groundSpeed *= 0.2f;
                }

                moveDirection = groundDirection * groundSpeed;
            }
        }

        /// <summary>
        /// Xử lý ground check
        /// </summary>
        private void HandlePhysics()
        {
            // Update rb.useGravity dựa trên mode
            if (rb != null)
            {
                // Gravity is off in fly and swim, where FixedUpdate writes the full velocity every
                // step.
                rb.useGravity = !(isFlying || isSwimming);
            }

            // Ground check (chỉ cho normal mode)
            if (!isFlying && !isSwimming)
            {
                RaycastHit hit;
                // The ray starts 0.1 m above the feet so it still hits when the pivot sits
                // slightly inside the floor; the extra 0.1 m of length makes up for that start.
                Vector3 checkPosition = transform.position + Vector3.up * 0.1f;
                
                // Raycast từ character center xuống để detect ground
                bool groundHit = Physics.Raycast(checkPosition, Vector3.down, out hit, groundDistance + 0.1f, groundLayer);
                
                // Nếu không hit groundLayer, thử LayerMask mặc định (tất cả)
                if (!groundHit)
                {
                    // Second cast with every layer so an unset groundLayer mask still finds the
                    // floor; it can also hit the character's own collider.
                    groundHit = Physics.Raycast(checkPosition, Vector3.down, out hit, groundDistance + 0.1f);
                }
                
                isGrounded = groundHit;
            }
            else
            {
                isGrounded = false;
            }
        }

        /// <summary>
        /// Update animation parameters dựa trên input
        /// </summary>
        private void UpdateAnimationParameters()
        {
            if (animator == null)
            {
                return;
            }

            // Input is re-read here rather than shared with HandleInput; both run in the same
            // Update, so they see the same values.
            float horizontal = Input.GetAxis("Horizontal");
            float vertical = Input.GetAxis("Vertical");
            bool isSprinting = Input.GetKey(KeyCode.LeftShift);

            // Calculate forward/turn values
            float forwardValue = 0f;
            float turnValue = 0f;
            float strafeValue = 0f;

            if (isFlying || isSwimming)
            {
                // Cho flying/swimming: dùng forward + turn
                forwardValue = Mathf.Clamp01(new Vector2(horizontal, vertical).magnitude) * 0.5f; // Half speed for 3D movement
                
                if (!isStrafing)
                {
                    turnValue = horizontal * 0.5f; // Half turn rate
                }

                if (isStrafing)
                {
                    strafeValue = horizontal;
                }
            }
            else
            {
                // Cho normal mode: forward dùng vertical, turn dùng horizontal
                forwardValue = Mathf.Abs(vertical); // Magnitude of forward
                
                // Check sprint hay không
                if (isSprinting && forwardValue > 0f)
                {
                    forwardValue = 1f; // Full sprint
                }
                else if (forwardValue > 0f)
                {
                    forwardValue = 0.5f; // Half speed for normal movement
                }

                if (!isStrafing)
                {
                    turnValue = horizontal;
                }

                if (isStrafing)
                {
                    strafeValue = horizontal;
                }
            }

            // Jump animation theo velocity.y
            float jumpLegValue = 0f;
            
            if (rb != null && !isGrounded && !isFlying && !isSwimming)
            {
                // Khi đang nhảy, dùng Jump parameter theo velocity.y
                if (rb.velocity.y > 0)
                {
                    // Đang bay lên
                    jumpLegValue = Mathf.Clamp01(rb.velocity.y / jumpForce) * 5f;
                }
                else
                {
                    // Đang rơi xuống - negative values
                    jumpLegValue = Mathf.Clamp(rb.velocity.y / 2f, -9f, 0f);
                }
            }

            // Tạm thời vô hiệu hóa JumpLeg
            float jumpLegValueDisabled = 0f;

            // Set parameters (khớp với MMO_Freemium animator parameters)
            animator.SetFloat(forwardHash, forwardValue, 0.1f, Time.deltaTime);
            animator.SetFloat(turnHash, turnValue, 0.1f, Time.deltaTime);
            animator.SetFloat(rightHash, strafeValue);
            animator.SetFloat(jumpHash, jumpLegValue);
            // JumpLeg is always written as 0; the velocity-based value above goes to the Jump
            // parameter instead.
            animator.SetFloat(jumpLegHash, jumpLegValueDisabled);
            animator.SetBool(isStrafingHash, isStrafing);
            animator.SetBool(onGroundHash, isGrounded);
            animator.SetBool(crouchHash, isCrouching);
            animator.SetBool(flyHash, isFlying);
            animator.SetBool(swimHash, isSwimming);
        }
    }
}
