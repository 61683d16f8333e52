/*
 * Builds a vehicle's visible body from a car definition, fits physics, camera and effect
 * attachments to it, and fades it out and back in. ApplyCarState injects dependencies, looks the
 * CarDef up by id and hands it to LoadCarModel, which replaces any previous model and snaps wheel
 * colliders, lights, smoke, weapons and other attachments to named dummy children of the new
 * model. LocateMaterialsToFade must run before FadeOut or FadeIn, because both act only on the
 * opaque materials and transparent renderers it collects. FadeOut also ignores collisions against
 * every player's hit box, and FadeIn re-enables them. After Unity deserializes the component,
 * _flaresDict is rebuilt from the eight serialized light transforms.
 */
using LordaraLib.SharedLogic.Modules;
using System.Collections;
using System.Collections.Generic;
using EVP;
using UnityDI;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace DesertWars
{
    public partial class BodyChanger : Photon.PunBehaviour, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Filled by ContainerHolder.Container.BuildUp in ApplyCarState; it is not set before that
        /// call.
        /// </summary>
        [Inject] private LordaraLib.SharedLogic.Definitions _definitions;

        [SerializeField] private Transform _container;
        [SerializeField] private VehicleController _vehicleController;
        [SerializeField] private VehicleViewConfig _vehicleViewConfig;
        [SerializeField] private Transform _smoke;
        [SerializeField] private Transform _weaponLeft;
        public Transform _weaponRight;
        [SerializeField] private Transform _taillight_right;
        [SerializeField] private Transform _taillight_left;
        [SerializeField] private Transform _reverse_right;
        [SerializeField] private Transform _reverse_left;
        [SerializeField] private Transform _headlight_right_1;
        [SerializeField] private Transform _headlight_left_1;
        [SerializeField] private Transform _brakelight_right;
        [SerializeField] private Transform _brakelight_left;

        /// <summary>
        /// Turns false as soon as FadeOut starts, while the alpha coroutines are still running, and
        /// true again in FadeIn.
        /// </summary>
        public bool Visible { get; private set; } = true;

        private GameObject _carModel;
        private Damageable _damageable;
        private GameObject _reflection;
        /// <summary>
        /// Set only when FadeOut disabled a PlanarShadowCaster, so FadeIn re-enables the caster
        /// only in that case.
        /// </summary>
        private bool _needResetPlanar;

        /// <summary>
        /// Reads the Renderer on the root of the instantiated model, so LoadCarModel must have run
        /// first.
        /// </summary>
        public Renderer GetCarBodyRenderer () {
            return _carModel.GetComponent<Renderer>();
        }

        /// <summary>
        /// Unity's serializer does not store Dictionary fields, so this map is filled in
        /// OnAfterDeserialize, keyed by the dummy name each light transform snaps to.
        /// </summary>
        [SerializeField]
        private Dictionary<string, Transform> _flaresDict = new Dictionary<string, Transform>();

        /// <summary>
        /// Added to each wheel dummy's world position, so a wheel collider sits 0.2 units above its
        /// visual wheel.
        /// </summary>
        Vector3 _wheelColliderOffset = Vector3.up * 0.2f;

        /// <summary>
        /// Maps a VehicleController wheel slot to the child name of its wheel in the model; slot 0
        /// is placed on the child named "fl".
        /// </summary>
        Dictionary<int, string> _wheelIndexToName = new Dictionary<int, string>() {
            { 0, "fl" },
            { 1, "fr" },
            { 2, "rl" },
            { 3, "rr" }
        };

        string[] _bodyList = new string[] { "aerobus", "aerobus_2" };

        /// <summary>
        /// This list and transparentRenderer are appended to by LocateMaterialsToFade, which does
        /// not clear them first.
        /// </summary>
        List<Material> opaqueMaterials = new List<Material>();

        List<Renderer> transparentRenderer = new List<Renderer>();

        private void Awake () {
            // Cached for the hit box that FadeOut and FadeIn include in or exclude from
            // collisions.
            _damageable = GetComponent<Damageable>();
        }

        public void ApplyCarState (CarState carState) {
            // Injection has to happen before _definitions is read on the next line.
            ContainerHolder.Container.BuildUp(this);
            var hasKey = _definitions.CarDefDict.ContainsKey(carState.CarId);
            // On an unknown id the error is logged and the current model stays as it is.
            if (!hasKey) {
                Debug.LogError("CarDefDict does not contain key " + carState.CarId);
                return;
            }
            var car = _definitions.CarDefDict[carState.CarId];
            LoadCarModel(car);
        }

        /// <summary>
        /// Sorts child renderers by the blend mode of their first material: those blending with
        /// SrcAlpha are hidden outright on fade, and all materials of the others are dithered to
        /// zero alpha. Particle renderers, and renderers whose first material has no _SrcBlend
        /// property, are left out of both lists. renderer.materials yields per-renderer material
        /// instances, so fading this car does not change the shared assets.
        /// </summary>
        public void LocateMaterialsToFade () {
            Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
            foreach (var renderer in renderers) {
                if (renderer is ParticleSystemRenderer) {
                    continue;
                }

                Material[] materials = renderer.materials;
                bool hasSrcBlend = materials[0].HasProperty("_SrcBlend");
                if (!hasSrcBlend) {
                    continue;
                }

                bool transparent = materials[0].GetInt("_SrcBlend") == (int)UnityEngine.Rendering.BlendMode.SrcAlpha;
                if (transparent) {
                    transparentRenderer.Add(renderer);
                } else {
                    opaqueMaterials.AddRange(materials);
                }
            }
        }

        /// <summary>
        /// Looks under Cars/Prefabs/ first and falls back to Cars/. Parenting with
        /// worldPositionStays false and then zeroing the local pose puts the model exactly on the
        /// slot.
        /// </summary>
        public static GameObject LoadCarFbx (CarDef def, Transform slot) {
            var prefab = Resources.Load("Cars/Prefabs/" + def.ModelName);
            if (prefab == null) {
                prefab = Resources.Load("Cars/" + def.ModelName);
            }
            GameObject carModel = Instantiate(prefab) as GameObject;
            carModel.transform.SetParent(slot, false);
            carModel.transform.localRotation = Quaternion.identity;
            carModel.transform.localPosition = Vector3.zero;
            return carModel;
        }

        /// <summary>
        /// Opaque materials fade over duration, one coroutine each, while transparent renderers and
        /// any active planar shadow caster are switched off at once.
        /// </summary>
        public void FadeOut (float duration) {
            int iter = 0;
            while (iter < opaqueMaterials.Count) {
                StartCoroutine(FadeOutCoroutine(opaqueMaterials[iter], duration));
                ++iter;
            }
            iter = 0;
            while (iter < transparentRenderer.Count) {
                transparentRenderer[iter].enabled = false;
                ++iter;
            }
            PlanarShadowCaster planarShadowCaster = gameObject.GetComponentInChildren<PlanarShadowCaster>();
            if (planarShadowCaster != null) {
                planarShadowCaster.enabled = false;
                _needResetPlanar = true;
            }

            Visible = false;
            // Stops physics contact between this car's hit box and each hit box in
            // CarScript.PlayersList while the car is hidden.
            for (int i = 0; i < CarScript.PlayersList.Count; i++) {
                Physics.IgnoreCollision(_damageable.hitBox, CarScript.PlayersList[i].damageable.hitBox);
            }
        }

        /// <summary>
        /// Reverses FadeOut: shows transparent renderers and the reflection, clears the dither
        /// keyword, sets alpha 1, restores gravity and collisions.
        /// </summary>
        public void FadeIn () {
            for (int i = 0; i < transparentRenderer.Count; ++i)
                transparentRenderer[i].enabled = true;
            if (_reflection != null) {
                _reflection.SetActive(true);
            }
            // Alpha jumps straight to 1. The _Color check comes before _Alpha, in the same order
            // FadeOutCoroutine uses, so each material is restored through the property it was
            // faded by.
            for (int i = 0; i < opaqueMaterials.Count; ++i) {
                opaqueMaterials[i].DisableKeyword("ENABLE_DITHER_FADE");

                if (opaqueMaterials[i].HasProperty("_Color")) {
                    Color color = opaqueMaterials[i].color;
                    color.a = 1f;
                    opaqueMaterials[i].color = color;
                } else if (opaqueMaterials[i].HasProperty("_Alpha")) {
                    opaqueMaterials[i].SetFloat("_Alpha", 1f);
                }
            }

            if (_needResetPlanar) {
                // Passing true finds the caster even if its GameObject is inactive.
                PlanarShadowCaster ps = gameObject.GetComponentInChildren<PlanarShadowCaster>(true);
                ps.enabled = true;
                _needResetPlanar = false;
            }

            Visible = true;
            GetComponent<CarGravityController>().useGravity = true;

            for (int i = 0; i < CarScript.PlayersList.Count; i++) {
                Physics.IgnoreCollision(_damageable.hitBox, CarScript.PlayersList[i].damageable.hitBox, false);
            }
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, so every lookup below searches _carModel,
        /// the new instance, instead of the container. transform.Find looks only at direct
        /// children, so every dummy used here must sit at the top level of the model.
        /// </summary>
        public void LoadCarModel (CarDef def) {
            if (_carModel != null) {
                Destroy(_carModel);
            }

            _carModel = LoadCarFbx(def, _container);

            var reflection = _carModel.transform.Find("reflection");
            if (reflection != null) {
                _reflection = reflection.gameObject;
            }

            // For each of the four slots, sets the collider radius from the definition, moves the
            // collider to the matching wheel dummy, and binds the dummy as the visual wheel. A
            // dummy at world y 0.35 puts its collider at 0.55.
            foreach (var wheelInfo in _wheelIndexToName) {
                var wheel = _carModel.transform.Find(wheelInfo.Value);
                _vehicleController.wheels[wheelInfo.Key].wheelCollider.radius = def.WheelRadiusOverride;
                _vehicleController.wheels[wheelInfo.Key].wheelCollider.transform.position = wheel.position + _wheelColliderOffset;
                _vehicleController.wheels[wheelInfo.Key].wheelTransform = wheel;
            }

            var camera = _carModel.transform.Find("camera");
            if (camera != null) {
                // The camera dummy sits behind the car, so its z is negated: a dummy at local (0,
                // 2.5, -6) gives view distance 6 and view height 2.5.
                _vehicleViewConfig.viewDistance = -camera.localPosition.z;
                _vehicleViewConfig.viewHeight = camera.localPosition.y;
            }

            // Each light transform either moves to its dummy and is activated, or is deactivated
            // when the model has no such dummy.
            foreach (var flareInfo in _flaresDict) {
                TryToSetTransformByDummy(flareInfo.Value, flareInfo.Key, _carModel);
            }

            TryToSetTransformByDummy(_smoke, "smoke", _carModel);

            TryToSetTransformByDummy(_weaponLeft, "gun_left", _carModel);
            TryToSetTransformByDummy(_weaponRight, "gun_right", _carModel);

            TryToSetPropeller(_carModel);

            TryToSetHub("rl_hub", _carModel);
            TryToSetHub("rr_hub", _carModel);
            TryToSetHub("fl_hub", _carModel);
            TryToSetHub("Fr_hub", _carModel);

            _vehicleController.ApplyRotationToWheelVisuals = def.ApplyRotationToWheelVisuals;

            TryToAddTrackUVAnimation();

            // AddShadowCaster acts only outside the "Main" scene, while the three setup calls
            // below act only inside it.
            AddShadowCaster();
            _carModel.AddComponent<CarLodScript>();

            SetupReflectionProbes();
            SetupCenterOfMass(def);
            RenderMenuShadows();

            // The model's own BoxCollider only sizes and places the Damageable hit box, and is
            // then disabled so that the hit box is the collider that remains.
            var boxCollider = _carModel.GetComponentInChildren<BoxCollider>();
            if (boxCollider != null) {
                var damageable = GetComponent<Damageable>();
                damageable.hitBox.transform.position = boxCollider.transform.position;
                damageable.hitBox.size = boxCollider.size;
                boxCollider.enabled = false;
            }

            var triggers = GetComponentInChildren<CollisionChecker>();
            // Rebuilds the side triggers around the CollisionChecker's BoxCollider after the new
            // body is in place.
            triggers.RecalculateTriggerSizes();

            var carScript = GetComponent<CarScript>();
            var bounds = GetCarBodyRenderer().bounds;
            var carExt = bounds.extents;
            // The x extent is used for both width and height. Extents of (1, 0.8, 2) give a shield
            // scale of (125, 125, 250).
            var carSize = new Vector3(carExt.x, carExt.x, carExt.z);
            var shieldEffectTransform = carScript.shieldEffect.GetComponent<Transform>();
            shieldEffectTransform.localScale = 125 * carSize;
            // Lifts the shield above the model's origin by half the height of the body bounds'
            // centre.
            shieldEffectTransform.position = _carModel.transform.position + Vector3.up * GetCarBodyRenderer().bounds.center.y / 2;
        }

        /// <summary>
        /// Only in the "Main" scene, refreshes the garage or menu projector shadow when this car is
        /// the garage car or the current car. When it is both, both shadows update.
        /// </summary>
        private void RenderMenuShadows () {
            if (SceneManager.GetActiveScene().name == "Main") {
                if (this == SetupCarScreen.GarageCar) {
                    GameObject.FindWithTag("GarageShadow").GetComponent<ProjectorShadowController>().UpdateShadow();
                }

                if (this == SetupCarScreen.CurrentCar) {
                    GameObject.FindWithTag("MenuShadow").GetComponent<ProjectorShadowController>().UpdateShadow();
                }
            }
        }

        private void SetupBrake () {
            if (SceneManager.GetActiveScene().name == "Main") {
                _vehicleController.Brake = true;
            }
        }

        /// <summary>
        /// Only in "Main", the definition's centre-of-mass offset is applied and the controller is
        /// allowed to take runtime changes.
        /// </summary>
        private void SetupCenterOfMass (CarDef def) {
            if (SceneManager.GetActiveScene().name == "Main") {
                _vehicleController.centerOfMassPosition = def.MassCenterOffset;
                _vehicleController.disallowRuntimeChanges = false;
            }
        }

        private void SetupReflectionProbes () {
            if (SceneManager.GetActiveScene().name == "Main") {
                var mr = _carModel.GetComponent<SkinnedMeshRenderer>();
                mr.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.BlendProbes;
            }
        }

        /// <summary>
        /// Builds a hidden "shadowcaster" child that shares the body's mesh. Its MeshRenderer is
        /// disabled and has probes, shadows and motion vectors turned off, so it draws nothing by
        /// itself and only supplies the PlanarShadowCaster with a renderer. Parenting with false
        /// keeps its zero local pose, which lines it up with the body.
        /// </summary>
        private void AddShadowCaster () {
            var scene = SceneManager.GetActiveScene();
            if (scene.name == "Main") {
                return;
            }

            var shadowCaster = new GameObject("shadowcaster");
            MeshRenderer newRenderer = shadowCaster.AddComponent<MeshRenderer>();
            newRenderer.lightProbeUsage = UnityEngine.Rendering.LightProbeUsage.Off;
            newRenderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Off;
            newRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            newRenderer.receiveShadows = false;
            newRenderer.motionVectorGenerationMode = MotionVectorGenerationMode.ForceNoMotion;
            newRenderer.enabled = false;
            newRenderer.material = new Material(Shader.Find("Diffuse"));

            var filter = shadowCaster.AddComponent<MeshFilter>();
            filter.sharedMesh = _carModel.GetComponent<SkinnedMeshRenderer>().sharedMesh;
            var planarShadow = shadowCaster.AddComponent<PlanarShadowCaster>();
            planarShadow._renderer = newRenderer;
            shadowCaster.AddComponent<ClearObjectLayer>();
            shadowCaster.transform.SetParent(_carModel.transform, false);
        }

        /// <summary>
        /// Returns the root skinned mesh's bounds in local space. Without that renderer it logs an
        /// error and returns a zero-sized box at the origin.
        /// </summary>
        public Bounds GetBoundingBox () {
            var skinnedMeshRenderer = _carModel.GetComponent<SkinnedMeshRenderer>();
            if (skinnedMeshRenderer != null) {
                return skinnedMeshRenderer.localBounds;
            }
            Debug.LogError("Can't get bounding box because mesh is null");
            return new Bounds();
        }

        /// <summary>
        /// Adds one TracksScript per material slot whose name contains "tracks", each pointed at
        /// its slot index, so two such slots get two components.
        /// </summary>
        private void TryToAddTrackUVAnimation () {
            Renderer renderer = _carModel.GetComponent<Renderer>();
            if (renderer == null) {
                return;
            }

            for (int i = 0; i < renderer.sharedMaterials.Length; ++i) {
                Material material = renderer.sharedMaterials[i];
                if (material.name.Contains("tracks")) {
                    TracksScript ts = _carModel.AddComponent<TracksScript>();
                    ts.Renderer = renderer;
                    ts.MaterialIndex = i;
                }
            }
        }

        void TryToSetHub (string hubName, GameObject carModel) {
            Transform hubTransform = carModel.transform.Find(hubName);

            if (hubTransform != null) {
                hubTransform.gameObject.AddComponent<HubScript>();
            }
        }

        /// <summary>
        /// A null transform is skipped. A missing dummy hides the transform, so a model without
        /// "gun_left" leaves the left weapon inactive.
        /// </summary>
        void TryToSetTransformByDummy (Transform tr, string dummyName, GameObject carModel) {
            if (tr == null) {
                return;
            }

            Transform dummyTransform = carModel.transform.Find(dummyName);

            if (dummyTransform != null) {
                tr.position = dummyTransform.position;
                tr.rotation = dummyTransform.rotation;
                tr.gameObject.SetActive(true);
            } else {
                tr.gameObject.SetActive(false);
            }
        }

        void TryToSetPropeller (GameObject carModel) {
            Transform dummyTransform = carModel.transform.Find("propeller");

            if (dummyTransform != null) {
                dummyTransform.gameObject.AddComponent<PropellerScript>();
            }
        }

        public void OnBeforeSerialize () {

        }

        /// <summary>
        /// Unity calls this after loading serialized fields. Assigning through the indexer replaces
        /// an existing key instead of throwing, so deserializing again does not fail. Unassigned
        /// lights become null entries, which TryToSetTransformByDummy skips.
        /// </summary>
        public void OnAfterDeserialize () {

            this._flaresDict["taillight_right"] = this._taillight_right;
            this._flaresDict["taillight_left"] = this._taillight_left;
            this._flaresDict["reverse_right"] = this._reverse_right;
            this._flaresDict["reverse_left"] = this._reverse_left;
            this._flaresDict["headlight_right_1"] = this._headlight_right_1;
            this._flaresDict["headlight_left_1"] = this._headlight_left_1;
            this._flaresDict["brakelight_right"] = this._brakelight_right;
            this._flaresDict["brakelight_left"] = this._brakelight_left;
        }

        /// <summary>
        /// Alpha follows the remaining time. With duration 0.5 and frames of 0.1 s it steps 0.8,
        /// 0.6 … 0, and after the loop it is forced to exactly 0, because the last step can
        /// undershoot. Every material's coroutine also hides the reflection object. A material that
        /// has neither _Color nor _Alpha only receives the dither keyword.
        /// </summary>
        private IEnumerator FadeOutCoroutine (Material material, float duration) {
            material.EnableKeyword("ENABLE_DITHER_FADE");

            if (_reflection != null) {
                _reflection.SetActive(false);
            }

            if (material.HasProperty("_Color")) {
                Color color = material.color;
                float timer = duration;
                while (timer > 0f) {
                    timer -= Time.deltaTime;
                    color.a = timer / duration;
                    material.color = color;
                    yield return null;
                }
                color.a = 0f;
                material.color = color;
            } else if (material.HasProperty("_Alpha")) {
                float timer = duration;
                while (timer > 0f) {
                    timer -= Time.deltaTime;
                    float alpha = timer / duration;
                    material.SetFloat("_Alpha", alpha);
                    yield return null;
                }
                material.SetFloat("_Alpha", 0f);
            }
            yield return null;
        }
    }
}
