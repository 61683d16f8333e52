/*
 * Spins a propeller at a rate driven by the vehicle's driven wheels, and cross-fades from a sharp
 * mesh to a motion-blurred mesh as it speeds up. Start caches both meshes' tint colours, or shows
 * only the sharp mesh and disables itself when the root has no VehicleController.
 */
using EVP;
using UnityEngine;

namespace DesertWars
{
    public partial class PropellerScript : MonoBehaviour
    {
        [SerializeField] private float wheelsRpmChangeRateLimit = 1000f;
        [SerializeField] private float speedCoeff = 10f;
        [SerializeField] private float minSpeed = 0f;
        [SerializeField] private float maxSpeed = 1200f;
        [SerializeField] private float _minAlpha = 0f;
        [SerializeField] private float _maxAlpha = 1f;
        private VehicleController m_vehicle;
        private Material _normal, _blur;
        private Color _normalColor, _blurColor;
        private float m_wheelsRpm;
        private float transition;

        private void Start()
        {
            m_vehicle = transform.root.GetComponent<VehicleController>();

            var normalTransform = transform.Find("propeller_normal");
            _normal = normalTransform.GetComponent<Renderer>().material;
            _normalColor = _normal.GetColor("_TintColor");

            var blurTransform = transform.Find("propeller_blur");
            _blur = blurTransform.GetComponent<Renderer>().material;
            _blurColor = _blur.GetColor("_TintColor");

            if (m_vehicle == null)
            {
                blurTransform.gameObject.SetActive(false);
                normalTransform.gameObject.SetActive(true);
                enabled = false;
            }
        }

        private void Update()
        {
            var wheelsAngularVelocity = 0f;
            var drivenWheelsCount = 0;

            foreach (var wheel in m_vehicle.wheelData)
            {
                if (wheel.wheel.drive)
                {
                    ++drivenWheelsCount;
                    wheelsAngularVelocity += wheel.angularVelocity;
                }
            }

            wheelsAngularVelocity /= drivenWheelsCount;

            // Rad/s times Rad2Deg gives deg/s, and dividing by 6 gives rev/min. MoveTowards lets
            // the stored RPM change by at most wheelsRpmChangeRateLimit per second.
            m_wheelsRpm = Mathf.MoveTowards(m_wheelsRpm, (wheelsAngularVelocity * Mathf.Rad2Deg / 6), wheelsRpmChangeRateLimit * Time.deltaTime);

            // With the defaults, an average of 10 rad/s is about 95.5 RPM, giving a speed of 955,
            // which stays inside the 0 to 1200 clamp. Rotate treats it as degrees per second.
            var speed = Mathf.Clamp(speedCoeff * m_wheelsRpm, minSpeed, maxSpeed);
            transform.Rotate(speed * Time.deltaTime, 0, 0);

            // Continuing the example, 955/1200 gives about 0.80, so the sharp mesh gets alpha 0.2
            // and the blurred mesh 0.8.
            transition = Mathf.InverseLerp(minSpeed, maxSpeed, speed);

            _normal.SetColor("_TintColor", new Color(
                    _normalColor.r,
                    _normalColor.g,
                    _normalColor.b,
                    Mathf.Lerp(_minAlpha, _maxAlpha, 1 - transition)
                )
            );
            _blur.SetColor("_TintColor", new Color(
                    _blurColor.r,
                    _blurColor.g,
                    _blurColor.b,
                    Mathf.Lerp(_minAlpha, _maxAlpha, transition)
                )
            );
        }
    }
}
