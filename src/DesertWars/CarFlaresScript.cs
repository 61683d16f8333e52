/*
 * Each frame turns the brake lights on while brake input is positive and the reverse lights on
 * while throttle is negative, reading both from the vehicle controller.
 */
using EVP;
using UnityEngine;

namespace DesertWars
{
	public partial class CarFlaresScript : MonoBehaviour
	{
		[SerializeField] private GameObject[] _brakeLights;
		[SerializeField] private GameObject[] _rearDriveLights;
		[SerializeField] private VehicleController _vehicleController;

		void Update()
		{
			for (int i = 0; i < _brakeLights.Length; i++)
			{
				_brakeLights[i].SetActive(_vehicleController.brakeInput > float.Epsilon);
			}

			for (int i = 0; i < _rearDriveLights.Length; i++)
			{
				_rearDriveLights[i].SetActive(_vehicleController.throttleInput < -float.Epsilon);
			}
		}
	}
}
