/*
 * Lets the main player switch the turret between named presets. Start applies Default and disables
 * the component on other cars. Each Fire2 press then toggles between Default and Sniper and
 * changes the camera mode to match. SetPreset finds the preset by name, assigns it to the turret,
 * shows or hides the target area, and leaves only that preset's controller enabled.
 */
using UnityDI;
using System.Linq;
using UnityEngine;
using UnityStandardAssets.CrossPlatformInput;

namespace AlteDex
{
    public partial class F3DTurretPresetSwitcher : MonoBehaviour
    {
        [SerializeField] private CarScript _carScript;
        [SerializeField] private F3DTurret _turret;
        [SerializeField] private F3DTurretPreset[] _presets = new F3DTurretPreset[0];
        [SerializeField] private Behaviour[] _turretControllers = new Behaviour[0];

        private string _currentPreset;
        private RectTransform _targetArea;

        // The level's camera rig, which follows the main player's car.
        private EVP.VehicleCameraController _vehicleCameraController => _carScript.CameraController;

        private void Start()
        {
            ContainerHolder.Container.BuildUp(this);
            // Disabling stops Update, so Fire2 never changes presets on non-player cars, and they
            // skip the Default preset too.
            if (!_carScript.IsMainPlayer)
            {
                enabled = false;
                return;
            }
            DefaultPreset();
        }

        private void Update()
        {
            if (CrossPlatformInputManager.GetButtonDown("Fire2"))
            {
                // If _currentPreset holds any other value, such as null or an unknown name, Fire2
                // does nothing.
                if (_currentPreset == "Default")
                {
                    SniperPreset();
                    _vehicleCameraController.mode = EVP.VehicleCameraController.Mode.MouseOrbit;
                }
                else if (_currentPreset == "Sniper")
                {
                    DefaultPreset();
                    _vehicleCameraController.mode = EVP.VehicleCameraController.Mode.SmoothFollow;
                }
            }
        }

        public void SetPreset(string presetName)
        {
            // If two presets share a name, the first one wins. An unknown name leaves the turret,
            // controllers and _currentPreset unchanged.
            var preset = _presets.FirstOrDefault(x => x.Name == presetName);
            if (preset != null)
            {
                _turret._TurretPreset = preset;
                if (TargetArea != null)
                {
                    TargetArea.gameObject.SetActive(preset.TargetAreaActive);
                }
                // Every listed controller is turned off first so that only the chosen preset's
                // controller ends up enabled.
                foreach (var item in _turretControllers)
                {
                    item.enabled = false;
                }
                preset.TurretController.enabled = true;
                _currentPreset = preset.Name;
            }
        }

        private RectTransform TargetArea
        {
            get
            {
                // The target area is resolved from the container on first use and cached. A null
                // result is looked up again on the next access.
                if (_targetArea == null)
                {
                    _targetArea = ContainerHolder.Container.Resolve<RectTransform>("TargetArea");
                }
                return _targetArea;
            }
        }

        [ContextMenu("Default")]
        public void DefaultPreset()
        {
            SetPreset("Default");
        }

        [ContextMenu("Sniper")]
        public void SniperPreset()
        {
            SetPreset("Sniper");
        }
    }
}
