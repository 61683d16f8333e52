/*
 * Swaps the weapon model shown on a turret by spawning the prefab of the first preset whose type
 * matches. It then finds the yaw and pitch pivots and the shoot slots inside the new instance and
 * tells OnChangeModel subscribers about it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DesertWars;
using UnityEngine;

namespace AlteDex
{
    public partial class F3DWeaponView : MonoBehaviour
    {
        public List<F3DWeaponPreset> Presets = new List<F3DWeaponPreset>();

        public GameObject CurrentWeaponInstance;
        public HitChance HitChance;
        public Transform Yaw;
        public Transform Pitch;
        public ObjectAligner[] ShootSlots;
        public Action<Transform> OnChangeModel = delegate { };

        public ObjectAligner[] TurretSocket
        {
            get
            {
                return ShootSlots;
            }
        }

        public void SetCurrentWeapon(F3DFXType type)
        {
            if (CurrentWeaponInstance != null)
            {
                // The old instance first gets a "Despawn" message, which its scripts may handle or
                // ignore, and is then destroyed.
                CurrentWeaponInstance.BroadcastMessage("Despawn", SendMessageOptions.DontRequireReceiver);
                GameObject.Destroy(CurrentWeaponInstance);
            }

            for (int i = 0; i < Presets.Count; i++)
            {
                if (Presets[i].Type == type)
                {
                    CurrentWeaponInstance = GameObject.Instantiate(Presets[i].Prefab);
                    // Passing false keeps the prefab's local transform, and the position is then
                    // zeroed onto this object.
                    CurrentWeaponInstance.transform.SetParent(transform, false);
                    CurrentWeaponInstance.transform.localPosition = Vector3.zero;

                    var hasMesh = CurrentWeaponInstance.GetComponent<MeshRenderer>() != null;

                    var meshCombiner = CurrentWeaponInstance.AddComponent<PestelMeshCombiner>();
                    meshCombiner.UseOnlyMeshesWithSameMaterial = true;
                    // The root is combined only if it has its own MeshRenderer.
                    meshCombiner.IncludeThisTransformToCombine = hasMesh;

                    HitChance = CurrentWeaponInstance.GetComponent<HitChance>();

                    var allTransforms = CurrentWeaponInstance.GetComponentsInChildren<Transform>();
                    // First throws if the model has no transform named exactly "yaw" or "pitch".
                    Yaw = allTransforms.First(x => x.name == "yaw");
                    Pitch = allTransforms.First(x => x.name == "pitch");

                    // Every transform whose name contains "shootslot" gets a new ObjectAligner,
                    // and those aligners become the shoot slots.
                    ShootSlots = allTransforms.Where(x => x.name.Contains("shootslot")).Select(x => x.gameObject.AddComponent<ObjectAligner>()).ToArray();
                    OnChangeModel(CurrentWeaponInstance.transform);
                    return;
                }
            }

            // If no preset matches, only this error is logged and the other fields are not
            // changed.
            Debug.LogError("Weapon preset for " + type + " not found");
        }
    }
}
