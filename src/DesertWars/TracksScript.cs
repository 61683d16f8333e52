/*
 * Scrolls a track material's texture sideways in step with the average angular velocity of the
 * parent vehicle's driven wheels, so the tracks appear to move.
 */
using EVP;
using UnityEngine;

namespace DesertWars
{
	public partial class TracksScript : MonoBehaviour
    {
		public Renderer Renderer;
		public int MaterialIndex;
		[SerializeField] private float speedCoeff = 0.01f;
		private VehicleController m_vehicle;
		private Vector2 _uvOffset;

		private void Start()
		{
			m_vehicle = GetComponentInParent<VehicleController>();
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

			// The offset only builds up while the renderer is shown, so hidden tracks keep their
			// last position.
			if(Renderer.enabled)
			{
			    _uvOffset += Vector2.right * speedCoeff * wheelsAngularVelocity * Time.deltaTime;
			    Renderer.materials[MaterialIndex].SetTextureOffset("_MainTex", _uvOffset);
			}
		}
    }
}
