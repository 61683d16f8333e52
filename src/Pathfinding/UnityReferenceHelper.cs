/*
 * Gives each scene object a serialized GUID, creating one when it is empty and replacing it when
 * another loaded helper holds the same value.
 */
using UnityEngine;

namespace Pathfinding {
	/**
	 * Helper class to allow easy referencing to scene objects when using A*
	 */
	[ExecuteInEditMode]
	[HelpURL("http://docs.example/astar/docs/class_pathfinding_1_1_unity_reference_helper.php")]
	public partial class UnityReferenceHelper : MonoBehaviour {
		[SerializeField] private string guid;

		public string GetGUID () {
			return guid;
		}

		public void Awake () {
			// Calling Reset here also checks objects that already carry a GUID, for example copies
			// made in edit mode.
			Reset();
		}

		public void Reset () {
			if (string.IsNullOrEmpty(guid)) {
				guid = Pathfinding.Util.Guid.NewGuid().ToString();
				Debug.Log ("Created new GUID - "+guid);
			} else {
				//Duplicate
				foreach (var helper in FindObjectsOfType(typeof(UnityReferenceHelper)) as UnityReferenceHelper[]) {
					if (helper != this && guid == helper.guid) {
						guid = Pathfinding.Util.Guid.NewGuid().ToString();
						Debug.Log ("Created new GUID - "+guid);
						break;
					}
				}
			}
		}
	}
}
