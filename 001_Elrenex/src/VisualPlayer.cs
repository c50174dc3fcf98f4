/*
 * Drives the local player's avatar: leg IK and grounding, avatar download, and height calibration.
 * Awake builds the leg IK and grounder rig under the VRIK root, then subscribes to avatar changes
 * and tracking-settings changes. Start detaches the object and loads the current avatar. Each load
 * cancels the previous loader and starts a new AvatarObjectLoader. When it completes, the previous
 * avatar's textures and meshes are freed, except on the first load. The downloaded mesh is then
 * transferred onto this object, the downloaded object is destroyed, and height calibration runs
 * two seconds later. OnDestroy cancels any pending load and removes both subscriptions.
 */
using System;
using System.Collections;
using System.Threading.Tasks;
using RootMotion.FinalIK;
using Elrenex.Core.Ioc;
using Elrenex.Core.Settings;
using Elrenex.Shared.DataStorage;
using Elrenex.Shared.Network.Player;
using VContainer;
using ReadyPlayerMe.Core;
using ReadyPlayerMe.XR;
using UnityEngine;

[Injectable(Scope.CLIENT_ROOT)]
public class VisualPlayer : MonoBehaviour
{

    [SerializeField] private NetworkHandIK leftHandIK;
    
    [SerializeField] private NetworkHandIK rightHandIK;
    public NetworkHandIK LeftHandIK => leftHandIK;
    public NetworkHandIK RightHandIK => rightHandIK;
    #region IK
    
    [SerializeField] 
    private VRIK vrik;
    
    public VRIK Vrik => vrik;

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private HeightCalibrator heightCalibrator;
    public HeightCalibrator HeightCalibrator => heightCalibrator;

    [SerializeField]
    private Transform worldAnchor;
    public Transform WorldAnchor => worldAnchor;
    
    [Inject]
    private ClientDataStorage _clientDataStorage;
    
    [Inject]
    private GlobalSettingsManager _globalSettingsManager;

    private TrackingIKSettings _trackingIKSettings;
    
    

    #endregion
    
    #region Avatar
    [SerializeField]
    private ParticleSystem loadAvatarEffect;
    [SerializeField] private GameObject[] visualGameObjects;
    
    [SerializeField]
    private LayerMask _grounderLayerMask;
    private const float MALE_DEFAULT_HEIGHT = 1.7f;

    private const float FEMALE_DEFAULT_HEIGHT = 1.6f;
    /// <summary>
    /// Any gender other than Masculine gives 1.6. A null avatarData also gives 1.6, because the
    /// null-conditional yields null, which is not equal to Masculine.
    /// </summary>
    public float AvatarDefaultHeight => avatarData?.AvatarMetadata.OutfitGender != OutfitGender.Masculine ? FEMALE_DEFAULT_HEIGHT : MALE_DEFAULT_HEIGHT;
    
    [SerializeField]
    private AvatarData avatarData;
    private AvatarObjectLoader _avatarLoader;
    public AvatarConfig _avatarConfig;
    public Animator Animator => _animator;
    
    /// <summary>
    /// This stays false until the first model is applied, so the scene's initial meshes are never
    /// freed.
    /// </summary>
    bool _isFirstLoadDone;
    #endregion

    private void Awake()
    {
      
        // The effect plays only while a load is in progress.
        loadAvatarEffect.Stop();
        
        SetupLegIkAndFGrounder(vrik);
        // _clientDataStorage is used without a null check, so injection must have happened before
        // Awake. Every later change of the current avatar starts a new load.
        _clientDataStorage.OnCurrentAvatarChanged += UpdateAvatar;
        
        // Tracking-setting updates are subscribed only when both the settings manager and its
        // tracking settings are present; OnDestroy checks the same field before unsubscribing.
        if (_globalSettingsManager)
        {
            _trackingIKSettings = _globalSettingsManager.GetTrackingIKSettings();
            if (_trackingIKSettings)
                _trackingIKSettings.Subscribe(OnTrackingSettingsChanged);
        }
    }

   

    void Start()
    {
        // Setting the parent to null keeps the world position, so moving the former parent no
        // longer carries this object.
        transform.parent = null;
        // This loads whatever avatar is already current, because the Awake subscription only
        // reacts to later changes.
        UpdateAvatar();
        
    }

    private void OnDestroy()
    {
        _avatarLoader?.Cancel();
        _clientDataStorage.OnCurrentAvatarChanged -= UpdateAvatar;
        if (_trackingIKSettings)
            _trackingIKSettings.Unsubscribe(OnTrackingSettingsChanged);
    }

    /// <summary>
    /// A "Grounder" object is created under the VRIK root, with one child per leg. Each child gets
    /// a LimbIK on the thigh-calf-foot chain, and a GrounderIK on the grounder object drives both
    /// legs plus the pelvis. It raycasts against _grounderLayerMask. The rig depends on the VRIK
    /// references being assigned before Awake.
    /// </summary>
    private void SetupLegIkAndFGrounder(VRIK vrik)
    {
        // 1. Tạo một GameObject trung gian để chứa Grounder
        var grounderObj = new GameObject("Grounder");
        var legLIk = new GameObject("Left leg IK");
        var legRIk = new GameObject("Right leg IK");
        grounderObj.transform.SetParent(vrik.transform);

        legLIk.transform.SetParent(grounderObj.transform);
        legRIk.transform.SetParent(grounderObj.transform);

        var leftLegThight = vrik.references.leftThigh;
        var leftLegCalf = vrik.references.leftCalf;
        var leftLegFoot = vrik.references.leftFoot;
        var leftLegIkSolver = legLIk.AddComponent<LimbIK>();
        leftLegIkSolver.fixTransforms = true;
        leftLegIkSolver.solver.SetChain(leftLegThight, leftLegCalf, leftLegFoot, vrik.transform);
        leftLegIkSolver.solver.goal = AvatarIKGoal.LeftFoot;
        leftLegIkSolver.solver.bendModifier =
            IKSolverLimb.BendModifier.Animation;
        // The bend normals are fixed per leg and mirror each other in their y and z signs.
        leftLegIkSolver.solver.bendNormal = new Vector3(0.02729047f, -0.003537965f, 0.01378182f);

        var rightLegThight = vrik.references.rightThigh;
        var rightLegCalf = vrik.references.rightCalf;
        var rightLegFoot = vrik.references.rightFoot;
        var rightLegIkSolver = legRIk.AddComponent<LimbIK>();
        rightLegIkSolver.fixTransforms = true;
        rightLegIkSolver.solver.SetChain(rightLegThight, rightLegCalf, rightLegFoot, vrik.transform);
        rightLegIkSolver.solver.goal = AvatarIKGoal.RightFoot;
        rightLegIkSolver.solver.bendModifier =
            IKSolverLimb.BendModifier.Animation;
        rightLegIkSolver.solver.bendNormal = new Vector3(0.02734545f, 0.003537846f, -0.01370747f);

        // 2. Thêm component GrounderIK vào đối tượng trung gian
        var grounderVRIK = grounderObj.AddComponent<GrounderIK>();

        var grounderSolver = grounderVRIK.solver;
        grounderSolver.layers = _grounderLayerMask;
        // The legs are listed left then right, the same order the solvers were built in.
        grounderVRIK.legs = new IK[] { leftLegIkSolver, rightLegIkSolver }; // Tham chiếu các chân IK
        grounderVRIK.pelvis = vrik.references.pelvis; // Tham chiếu pelvis từ VRIK
        grounderVRIK.characterRoot = vrik.references.root;
        grounderVRIK.rootRotationSpeed = 5f;
        grounderVRIK.maxRootRotationAngle = 45f;

        // Cài đặt cho Grounding Solver
        grounderSolver.maxStep = 0.8f; // Khoảng cách bước tối đa (giảm xuống để giảm bước lớn)
        grounderSolver.heightOffset = 0.0f;
        grounderSolver.footSpeed = 2.5f; // Tốc độ di chuyển chân theo vị trí
        grounderSolver.footRadius = 0.15f;
        grounderSolver.prediction = 0.05f; // Dự đoán để mượt hơn
        grounderSolver.footRotationWeight = 1.0f; // Trọng số xoay bàn chân
        grounderSolver.footRotationSpeed = 7f; // Tốc độ xoay bàn chân
        grounderSolver.maxFootRotationAngle = 45f; // Góc xoay tối đa của chân
        grounderSolver.rotateSolver = false; // Không xoay solver để tránh rối
        grounderSolver.pelvisSpeed = 5f; // Tốc độ di chuyển pelvis
        grounderSolver.pelvisDamper = 0f;
        grounderSolver.rootSphereCastRadius = 0.1f;
        grounderSolver.overstepFallsDown = true;
        grounderSolver.quality =
            Grounding
                .Quality.Best;
    }

    private void OnTrackingSettingsChanged(TrackingIKSettings trackingIKSettings)
    {
        // Tracking-setting changes are passed straight to the height calibrator.
        heightCalibrator.OnTrackingSettingsChanged(trackingIKSettings);
    }
    

    void UpdateAvatar()
    {
        // Only the first entry of versions is read. A null avatar, null versions list or null
        // entry yields no URL, and nothing loads.
        var avatarUrl = _clientDataStorage.CurrentAvatar?.versions?[0]?.prefabUrl;
        if (!string.IsNullOrEmpty(avatarUrl))
        {
            OnAvatarChanged(avatarUrl);
        }
    }
    
    private void OnAvatarChanged(string url)
    {
        if (!string.IsNullOrEmpty(url))
        {
            AvatarLoader(url);
        }
    }

    public void ConfigLayer(LayerType layer)
    {
        foreach (var visual in visualGameObjects)
        {
            if(visual == null)
                continue;
         
            visual.layer = (int)layer;
        }
    }

    /// <summary>
    /// Main function to load the avatar into the player
    /// </summary>
    private void AvatarLoader(string prefabUrl)
    {
        loadAvatarEffect.Play();
        // Cancelling the earlier loader leaves only the newest request to complete and replace the
        // mesh.
        _avatarLoader?.Cancel();
        _avatarLoader = new AvatarObjectLoader(true);
        _avatarLoader.AvatarConfig = _avatarConfig;
        _avatarLoader.LoadAvatarAsync(prefabUrl);
        // The lambda discards the Task that OnModelLoaded returns.
        _avatarLoader.OnCompleted += (sender, e) => { OnModelLoaded(sender, e); };
        _avatarLoader.OnFailed += (sender, e) => { OnLoadFailed(sender, e, prefabUrl); };
    }

    private void OnLoadFailed(object sender, FailureEventArgs failureEventArgs, string prefabUrl)
    {
        // A failure is only logged.
        Debug.Log($"Failed to load avatar from {prefabUrl}. Error: {failureEventArgs.Message}");
    }

    private Task OnModelLoaded(object sender, CompletionEventArgs args, Action onCompleted = null)
    {
        UpdateAvatar(args);
        return Task.CompletedTask;
    }

    private void UpdateAvatar(CompletionEventArgs newAvatar)
    {
        // The freeing step scans whatever SkinnedMeshRenderers sit under this object at that
        // moment, so it has to run before the new mesh is transferred.
        if (_isFirstLoadDone)
        {
            FreeOldAvatarResources();
        }
        AvatarMeshHelper.TransferMesh(newAvatar.Avatar, gameObject);
        // Every completed load starts its own delayed calibration. Two loads within two seconds
        // therefore calibrate twice.
        StartCoroutine(CalibrateHeightCalibrator());

        loadAvatarEffect.Stop();
        // The downloaded object is destroyed once its mesh has been transferred onto this object.
        Destroy(newAvatar.Avatar);
        _isFirstLoadDone = true;
    }
    // Hàm giải phóng tài nguyên của avatar cũ
    private void FreeOldAvatarResources()
    {
        // Lấy tất cả SkinnedMeshRenderer trong avatar hiện tại
        SkinnedMeshRenderer[] renderers = GetComponentsInChildren<SkinnedMeshRenderer>();
        // For each shared material, each listed texture property that exists and holds a texture
        // is destroyed. Properties that are absent or empty are skipped.
        foreach (var renderer in renderers)
        {
            if (renderer.sharedMaterials != null)
            {
                foreach (var material in renderer.sharedMaterials)
                {
                    if (material == null)
                        continue;
                    string[] texturePropertyNames =
                    {
                        "baseColorTexture",
                        "normalTexture",
                        "metallicRoughnessTexture",
                        "emissiveTexture",
                        "transmissionTexture",
                        "occlusionTexture"
                    };
                    foreach (string prop in texturePropertyNames)
                    {
                        if (material.HasProperty(prop))
                        {
                            Texture tex = material.GetTexture(prop);
                            if (tex != null)
                            {
                                Destroy(tex);
                            }
                        }
                    }
                }
                // Giải phóng mesh (lưu ý: nếu mesh được dùng chung, cần cẩn thận)
                if (renderer.sharedMesh != null)
                {
                    // A mesh is destroyed only on renderers whose sharedMaterials array is not
                    // null.
                    Destroy(renderer.sharedMesh);
                }
            }
        }
    }
    
    private IEnumerator CalibrateHeightCalibrator()
    {
        // Portal maybe consume performance so wait 2 seconds
        yield return new WaitForSeconds(2f);
        // The calibrator is called only after the two-second wait has elapsed.
        heightCalibrator.CalibrateHeight();
    }


}
