using UnityEngine;

namespace DesertWars
{
	public partial class CarFlaresScript : MonoBehaviour
	{
		void Update()
		{
			for (int i = 0; i < _brakeLights.Length; i++)
			{
				// Epsilon thresholds keep the lights off at exactly zero input; reverse lights
				// follow negative throttle.
				_brakeLights[i].SetActive(_vehicleController.brakeInput > float.Epsilon);
			}

			for (int i = 0; i < _rearDriveLights.Length; i++)
			{
				_rearDriveLights[i].SetActive(_vehicleController.throttleInput < -float.Epsilon);
			}
		}
	}
}
