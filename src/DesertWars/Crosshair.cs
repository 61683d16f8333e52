/*
 * Drives a UI crosshair from the player car's weapon and target selector every frame. LateUpdate
 * switches the visible set of crosshair objects when the weapon's crosshair type changes. It then
 * passes the selector's lock value through SetLockValue and moves the crosshair toward the
 * target's on-screen hit box, or back to the TargetArea. It also shows the cantShoot marker when
 * the target is beyond weapon range. SetCurrentCrosshair hides every variant object, then enables
 * those for the chosen type and stores it so SetLockValue and ShootingEnabled can branch on it.
 * Awake applies the serialized starting type before any frame runs.
 */
using UnityEngine;
using UnityEngine.UI;


namespace DesertWars
{
    public partial class Crosshair : MonoBehaviour
    {
        /// <summary>
        /// Starting type from the inspector; LateUpdate overwrites it with the player's weapon
        /// crosshair type whenever the two differ.
        /// </summary>
        public CrosshairType CurrentCrosshairType;
        [SerializeField] private GameObject cantShoot;
        [SerializeField] private GameObject cross;
        [SerializeField] private GameObject box;
        [SerializeField] private GameObject melee;
        [SerializeField] private GameObject sniper;
        [SerializeField] private GameObject sniperCross;
        [SerializeField] private GameObject beam;
        /// <summary>
        /// Its fillAmount shows lock progress, but only for the BEAM crosshair.
        /// </summary>
        [SerializeField] private Image beamLock;

        /// <summary>
        /// True only when the clamped lock value is exactly 1.
        /// </summary>
        public bool TargetLocked { get; private set; }

        private RectTransform rectTransform;
        private RectTransform canvasTransform;
        /// <summary>
        /// Type last applied by SetCurrentCrosshair; SetLockValue and ShootingEnabled branch on
        /// this rather than on CurrentCrosshairType.
        /// </summary>
        private CrosshairType currentCrosshair;
        private float currentLockValue;

        void Awake()
        {
            SetCurrentCrosshair(CurrentCrosshairType);
            rectTransform = GetComponent<RectTransform>();
            // Root canvas rect; its width and height scale 0..1 viewport coordinates to
            // canvas-local positions in LateUpdate.
            canvasTransform = transform.root.GetComponent<RectTransform>();
        }

        public void ShootingEnabled(bool enabled)
        {
            // For LOCKING_SQUARE, SetLockValue drives cantShoot from the lock value, so this call
            // leaves it alone.
            if (currentCrosshair != CrosshairType.LOCKING_SQUARE)
            {
                cantShoot.SetActive(!enabled);
            }
        }

        public void SetCurrentCrosshair(CrosshairType type)
        {
            // Hide every variant first so only the selected type's objects stay visible; cantShoot
            // is not touched here.
            cross.SetActive(false);
            box.SetActive(false);
            melee.SetActive(false);
            sniper.SetActive(false);
            sniperCross.SetActive(false);
            beam.SetActive(false);
            beamLock.gameObject.SetActive(false);

            currentCrosshair = type;
            switch (type)
            {
                case CrosshairType.SIMPLE_CROSSHAIR:
                    cross.SetActive(true);
                    break;
                case CrosshairType.LOCKING_SQUARE:
                    box.SetActive(true);
                    break;
                case CrosshairType.MELEE:
                    melee.SetActive(true);
                    break;
                case CrosshairType.SNIPER:
                    sniperCross.SetActive(true);
                    sniper.SetActive(true);
                    break;
                case CrosshairType.BEAM:
                    beam.SetActive(true);
                    beamLock.gameObject.SetActive(true);
                    break;
            }
        }

        public void SetLockValue(float value)
        {
            // Clamp into [0,1], so for example 1.3 becomes 1 and sets TargetLocked.
            value = Mathf.Clamp01(value);
            TargetLocked = (value == 1.0f);
            currentLockValue = value;

            switch (currentCrosshair)
            {
                case CrosshairType.SIMPLE_CROSSHAIR:
                    break;
                case CrosshairType.MELEE:
                    break;
                case CrosshairType.BEAM:
                    beamLock.fillAmount = value;
                    break;

                case CrosshairType.LOCKING_SQUARE:
                    // With no lock at all, show cantShoot and hide the box.
                    cantShoot.SetActive(value == 0.0f);
                    box.SetActive(value != 0.0f);
                    // Quantize to steps of 0.33 so the box shrinks in jumps: 0.5 gives
                    // floor(1.51)=1, so 0.33 and scale 1.67; 1.0 gives floor(3.03)=3, so 0.99 and
                    // scale 1.01.
                    value = Mathf.Floor(value / 0.33f) * 0.33f;
                    box.transform.localScale = Vector3.one * (2.0f - value);
                    break;

                case CrosshairType.SNIPER:
                    // The sniper ring shrinks smoothly from scale 2 at no lock to 1 at full lock,
                    // and is hidden at zero.
                    sniper.SetActive(value != 0.0f);
                    sniper.transform.localScale = Vector3.one * (2.0f - value);
                    break;
            }
        }

        void LateUpdate()
        {
            // No player car yet, so the crosshair keeps its current state.
            if (CarScript.Player == null)
            {
                return;
            }

            // Rebuild the visible set only when the weapon's type changes, not every frame.
            if (CurrentCrosshairType != CarScript.Player.WeaponController.WeaponDef.CrosshairType)
            {
                CurrentCrosshairType = CarScript.Player.WeaponController.WeaponDef.CrosshairType;
                SetCurrentCrosshair(CurrentCrosshairType);
            }

            CarScript targetCar = CarScript.Player.TargetSelector.targetCar;

            SetLockValue(CarScript.Player.TargetSelector.lockValue);

            // When the target is on screen, scale its viewport point by the canvas size; for
            // example, x 0.5 on a 1920-wide canvas gives 960.
            if (CarScript.Player.TargetSelector.CachedIsCarInFrame(targetCar) && targetCar != null)
            {
                Vector3 viewPortPoint = Camera.main.WorldToViewportPoint(targetCar.damageable.hitBox.transform.position);
                Vector3 localRectPoint = new Vector3(viewPortPoint.x * canvasTransform.rect.width, viewPortPoint.y * canvasTransform.rect.height, 0.0f);
                // The lerp factor is lockValue*2, so the crosshair reaches the target point at
                // half lock and stays there, because Vector3.Lerp clamps t; lockValue 0.25 places
                // it midway between TargetArea and the target.
                rectTransform.localPosition = Vector3.Lerp(TargetArea.instance.transform.localPosition, localRectPoint, CarScript.Player.TargetSelector.lockValue * 2.0f);
            }
            else
            {
                // Otherwise ease back to TargetArea in world space, closing deltaTime*10 of the
                // gap per frame (about 17% at 60 fps).
                rectTransform.position = Vector3.Lerp(rectTransform.position, TargetArea.instance.transform.position, Time.deltaTime * 10.0f);
            }
            
            if (targetCar != null)
            {
                float distance = (CarScript.Player.transform.position - targetCar.transform.position).magnitude;
                float maxDistance = CarScript.Player.WeaponController.GetCurrentWeaponMaxDistance();
                // This runs after SetLockValue, so for LOCKING_SQUARE it overrides the cantShoot
                // state set there; the marker shows only when the target is farther than the
                // weapon's maximum distance.
                cantShoot.SetActive(distance > maxDistance);
            }
            else
            {
                // No target means nothing is out of range, so clear the marker.
                cantShoot.SetActive(false);
            }
        }
    }
}
