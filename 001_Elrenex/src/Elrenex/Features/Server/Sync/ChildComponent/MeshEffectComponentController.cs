/*
 * Shows a particle mesh effect over a synced object's mesh. AwakeOverride loads ten effect prefabs
 * and a default material from Resources. SetMeshEffectComponentData then stores the synced
 * attributes, attaches the given mesh to the visual, and collects its renderers' materials. After
 * that it instantiates the prefab matching the effect type under the visual and points that
 * prefab's PSMeshRendererUpdater at the mesh. IsOn decides whether the effect object is active
 * and, when off, trims the renderer down to its first material. The setter-only properties just
 * store values; OnChangeAttributes and the Update... methods push them to the updater.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Fusion;
using Elrenex.Core.Log;
using Elrenex.Features.Server.Sync.Data;
using UnityEngine;

namespace Elrenex.Features.Server.Sync.ChildComponent
{
    /// <summary>
    /// Pairs an effect type with the prefab instantiated for it. Entries come from the inspector
    /// list and are also appended in AwakeOverride.
    /// </summary>
    [Serializable]
    public class MeshEffectPrefabs
    {
        public MeshEffectType meshEffectType;
        public GameObject     meshEffectPrefab;
    }

    public class MeshEffectComponentController : ChildComponentControllerBase
    {
        [SerializeField]
        private List<MeshEffectPrefabs> _effectPrefabsList = new List<MeshEffectPrefabs>();

        /// <summary>
        /// These setter-only properties write the fields and apply nothing. The matching Update...
        /// method or OnChangeAttributes has to run for a change to reach the effect.
        /// </summary>
        public string _meshEffectType;
        public string MeshEffectType { set { _meshEffectType = value; } }

        public Color _attributeValueColor;
        public Color AttributeValueColor { set { _attributeValueColor = value; } }

        public float _attributeValueIntensity;
        public float AttributeValueIntensity { set { _attributeValueIntensity = value; } }

        public Vector2 _scaleEffect;
        public Vector2 ScaleEffect { set { _scaleEffect = value; } }

        private string _meshEffectTypeChange;
        public string MeshEffectTypeChange { set { _meshEffectTypeChange = value; } }

        [SerializeField]
        private Material _materialME;

        private MeshFilter _meshFilter;

        public GameObject _currentPrefabME;

        private PSMeshRendererUpdater _psMeshRendererUpdater;

        private MeshRenderer _meshRenderer;

        /// <summary>
        /// Holds one list per MeshRenderer found under the visual. It stays empty when no plain
        /// mesh was supplied, which sends ResetBaseMaterial to its skinned-renderer branch.
        /// </summary>
        private List<List<Material>> _baseMaterials = new List<List<Material>>();

        private Transform _visual;

        protected override void AwakeOverride()
        {
            _attributeValueColor = Color.black;

            // Prefab names Effect1 to Effect10 are paired with ME_EFFECT1 to ME_EFFECT10; for
            // example, i = 0 gives "Effect1" and ME_EFFECT1. A name missing from MeshEffectType
            // makes the parse throw. A prefab missing from Resources leaves a null prefab in its
            // entry.
            for (int i = 0; i < 10; i++)
            {
                MeshEffectPrefabs meshEffectPrefabs = new MeshEffectPrefabs()
                {
                    meshEffectType   = (MeshEffectType)System.Enum.Parse(typeof(MeshEffectType), "ME_EFFECT" + (i + 1).ToString()),
                    meshEffectPrefab = LoadEffect("Effect" + (i + 1).ToString())
                };

                _effectPrefabsList.Add(meshEffectPrefabs);
            }

            _materialME = LoadMatDefaultMat();
        }

        private GameObject LoadEffect(string effectName)

        {
            GameObject rocketPrefab = Resources.Load(effectName) as GameObject;

            return rocketPrefab;
        }

        private Material LoadMatDefaultMat()
        {
            return Resources.Load<Material>("M_DefaultMeshEffect");
        }

        /// <summary>
        /// The mesh and materials are set up first, so ResetBaseMaterial has a renderer to trim.
        /// SetupMeshEffect then creates the effect instance, and OnIsOnChanged and
        /// OnChangeAttributes apply IsOn and the attributes to it.
        /// </summary>
        public void SetMeshEffectComponentData(MeshEffectComponentSyncData data, Mesh mesh, bool isContainMesh, bool isContainSkinMesh, bool isContainGOSkinnedMesh, GameObject goSkinnedMeshRenderer, Transform visual)
        {
            IsOn                  = data.isOn;
            _visual               = visual;
            _meshEffectType       = data.meshEffectType.ToString();
            _attributeValueColor  = data.attributeValueColor;
            _attributeValueIntensity = data.attributeValueIntensity;
            _scaleEffect          = data.scaleEffect;

            if (isContainMesh)
            {
                _meshFilter      = _visual.gameObject.AddComponent<MeshFilter>();
                _meshFilter.mesh = mesh;

                // Reading Renderer.materials gives each renderer its own material instances, and
                // those instances are what get stored.
                var meshrenders = _visual.gameObject.GetComponentsInChildren<MeshRenderer>();

                foreach (var meshrender in meshrenders)
                {
                    List<Material> materials = new List<Material>(meshrender.materials);
                    _baseMaterials.Add(materials);
                }
            }
            else if (isContainSkinMesh)
            {
                _visual.gameObject.AddComponent<SkinnedMeshRenderer>().sharedMesh = mesh;
            }

            // The MeshRenderer is added in every case and receives the flattened material lists in
            // order. For example, renderers with 2 and 1 materials give a 3-entry array.
            _meshRenderer = _visual.gameObject.AddComponent<MeshRenderer>();

            List<Material> listMats = new List<Material>();

            for (int i = 0; i < _baseMaterials.Count; i++)
            {
                for (int j = 0; j < _baseMaterials[i].Count; j++)
                {
                    listMats.Add(_baseMaterials[i][j]);
                }
            }

            var mats = listMats.ToArray();

            _meshRenderer.materials = mats;

            ResetBaseMaterial();
            SetupMeshEffect(isContainGOSkinnedMesh, goSkinnedMeshRenderer);
            OnIsOnChanged();
            OnChangeAttributes();
        }

        /// <summary>
        /// While IsOn is true this returns without changing anything. Otherwise every material
        /// after index 0 is removed, so [A, B, C] becomes [A].
        /// </summary>
        public void ResetBaseMaterial()
        {
            if (IsOn)
            {
                return;
            }

            if (_baseMaterials.Count > 0)
            {
                var materials       = _meshRenderer.materials.ToList();
                var removeMaterials = new List<Material>();

                for (int i = 1; i < materials.Count; i++)
                {
                    removeMaterials.Add(materials[i]);
                }

                for (int j = 0; j < removeMaterials.Count; j++)
                {
                    materials.Remove(removeMaterials[j]);
                }

                var newMats = materials.ToArray();

                _meshRenderer.materials = newMats;
            }
            else
            {
                // With no stored mesh materials, this branch trims the SkinnedMeshRenderer on the
                // visual's first child in the same way.
                var materials       = _visual.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().materials.ToList();
                var removeMaterials = new List<Material>();

                for (int i = 1; i < materials.Count; i++)
                {
                    removeMaterials.Add(materials[i]);
                }

                for (int j = 0; j < removeMaterials.Count; j++)
                {
                    materials.Remove(removeMaterials[j]);
                }

                var newMats = materials.ToArray();

                _visual.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().materials = newMats;
            }
        }

        /// <summary>
        /// This reads _currentPrefabME, so it needs SetupMeshEffect to have created an effect
        /// instance. The effect is shown when IsOn is true, and the materials are trimmed when it
        /// is false.
        /// </summary>
        public void OnIsOnChanged()
        {
            _currentPrefabME.SetActive(IsOn);

            if (IsOn)
            {
                OnChangeAttributes();
            }

            ResetBaseMaterial();
        }

        /// <summary>
        /// The method is async void, so callers cannot await it. The attributes are set
        /// immediately, and the effect is rebuilt only after a 0.5 second delay.
        /// </summary>
        public async void OnChangeAttributes()
        {
            if (IsOn)
            {
                _psMeshRendererUpdater.Color = _attributeValueColor;
                _psMeshRendererUpdater.Scale = _scaleEffect;
                _psMeshRendererUpdater.StartScaleMultiplier = _attributeValueIntensity;
                await UniTask.Delay(TimeSpan.FromSeconds(0.5f));
                _psMeshRendererUpdater.UpdateMeshEffect();
            }
        }

        /// <summary>
        /// Any previous effect instance is destroyed first. The type text is upper-cased before
        /// parsing, so "me_effect3" selects ME_EFFECT3. The new instance starts inactive until
        /// OnIsOnChanged activates it.
        /// </summary>
        public void SetupMeshEffect(bool isContainGOSkinnedMesh, GameObject goSkinnedMeshRenderer)
        {
            if (_currentPrefabME != null)
            {
                Destroy(_currentPrefabME);
            }

            string type = _meshEffectType.ToString();

            if (string.IsNullOrEmpty(type))
            {
                return;
            }

            var meType = (MeshEffectType)System.Enum.Parse(typeof(MeshEffectType), type.ToUpper());

            for (int i = 0; i < _effectPrefabsList.Count; i++)
            {
                if (_effectPrefabsList[i].meshEffectType == meType)
                {
                    _currentPrefabME = Instantiate(_effectPrefabsList[i].meshEffectPrefab, _visual.transform);
                    _currentPrefabME.SetActive(false);
                    break;
                }
            }

            _psMeshRendererUpdater                      = _currentPrefabME.GetComponent<PSMeshRendererUpdater>();
            _psMeshRendererUpdater.Color                = _attributeValueColor;
            _psMeshRendererUpdater.Scale                = _scaleEffect;
            _psMeshRendererUpdater.StartScaleMultiplier = _attributeValueIntensity;

            // The effect samples either the separate skinned-mesh object that was passed in or the
            // visual itself.
            if (isContainGOSkinnedMesh)
            {
                _psMeshRendererUpdater.MeshObject = goSkinnedMeshRenderer;
            }
            else
            {
                _psMeshRendererUpdater.MeshObject = _visual.gameObject;
            }

            _psMeshRendererUpdater.IsActive = IsOn;
            _psMeshRendererUpdater.UpdateMeshEffect();
        }

        /// <summary>
        /// Scale and intensity changes rebuild the effect at once. A color change only stores the
        /// value on the updater, and the change takes effect at the next UpdateMeshEffect call.
        /// </summary>
        public void UpdateScaleEffect()
        {
            _psMeshRendererUpdater.Scale = _scaleEffect;
            _psMeshRendererUpdater.UpdateMeshEffect();
        }

        public void UpdateColorAttribute()
        {
            if (_currentPrefabME == null)
            {
                return;
            }

            _psMeshRendererUpdater.Color = _attributeValueColor;
        }

        public void UpdateIntensityAttribute()
        {
            _psMeshRendererUpdater.StartScaleMultiplier = _attributeValueIntensity;
            _psMeshRendererUpdater.UpdateMeshEffect();
        }

        /// <summary>
        /// Start and stop both call OnIsOnChanged, so the result depends only on the current IsOn
        /// value.
        /// </summary>
        protected override void OnStartComponent()
        {
            LogHelper.LogWarning("OnStartComponent " + this.GetType().Name, gameObject);
            OnIsOnChanged();
        }

        protected override void OnStopComponent()
        {
            LogHelper.LogWarning("OnStopComponent " + this.GetType().Name, gameObject);
            OnIsOnChanged();
        }

        protected override void OnResetComponentToDefault()
        {
            LogHelper.LogWarning("OnResetComponentToDefault " + this.GetType().Name, gameObject);
        }
    }
}
