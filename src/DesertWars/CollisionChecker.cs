/*
 * Places six thin trigger boxes on the faces of this object's BoxCollider and reports whether any
 * of them touches another car. Awake gives every TriggerChecker the collider as its parent.
 * RecalculateTriggerSizes can be called in code or from the context menu, and also runs in edit
 * mode. It centres each trigger on one face, scales it to 90% of that face and gives it a
 * thickness of 0.1. A box of size (2, 1, 4) gives a front trigger at (0, 0, 2) with size (1.8,
 * 0.9, 0.1).
 */
using UnityEngine;

namespace DesertWars
{
	[ExecuteInEditMode]
	public partial class CollisionChecker : MonoBehaviour
	{
		public TriggerChecker Front, Back, Left, Right, Bottom, Top;
		/// <summary>
		/// Share of the face's two in-plane sizes that each trigger covers.
		/// </summary>
		[SerializeField] private float TriggerCollSizeKoeff = 0.9f;
		/// <summary>
		/// Thickness of each trigger along the axis normal to its face.
		/// </summary>
		[SerializeField] private float TriggerCollSize = 0.1f;

		private void Awake () {
			var collider = GetComponent<BoxCollider>();
			Front.parent = collider;
			Back.parent = collider;
			Left.parent= collider;
			Right.parent = collider;
			Bottom.parent = collider;
			Top.parent = collider;
		}

		public bool CollidingWithCar () {
			return Front.IsOtherCar || Back.IsOtherCar || Left.IsOtherCar || Right.IsOtherCar || Bottom.IsOtherCar || Top.IsOtherCar;
		}

		[ContextMenu("RecaclulateTriggerSizes")]
		public void RecalculateTriggerSizes () {
			var build = GetComponent<BoxCollider>();

			// Local position is reset so that only center offsets the trigger from the parent box.
			Front.gameObject.transform.localPosition = Vector3.zero;
			var front = Front.gameObject.GetComponent<BoxCollider>();
			front.center = new Vector3(0, 0, build.size.z / 2);
			front.size = new Vector3(build.size.x * TriggerCollSizeKoeff, build.size.y * TriggerCollSizeKoeff, TriggerCollSize);

			Back.gameObject.transform.localPosition = Vector3.zero;
			var back = Back.gameObject.GetComponent<BoxCollider>();
			back.center = new Vector3(0, 0, -build.size.z / 2);
			back.size = new Vector3(build.size.x * TriggerCollSizeKoeff, build.size.y * TriggerCollSizeKoeff, TriggerCollSize);

			Left.gameObject.transform.localPosition = Vector3.zero;
			var left = Left.gameObject.GetComponent<BoxCollider>();
			left.center = new Vector3(-build.size.x / 2, 0, 0);
			left.size = new Vector3(TriggerCollSize, build.size.y * TriggerCollSizeKoeff, build.size.z * TriggerCollSizeKoeff);

			Right.gameObject.transform.localPosition = Vector3.zero;
			var right = Right.gameObject.GetComponent<BoxCollider>();
			right.center = new Vector3(build.size.x / 2, 0, 0);
			right.size = new Vector3(TriggerCollSize, build.size.y * TriggerCollSizeKoeff, build.size.z * TriggerCollSizeKoeff);

			Top.gameObject.transform.localPosition = Vector3.zero;
			var top = Top.gameObject.GetComponent<BoxCollider>();
			top.center = new Vector3(0, build.size.y / 2, 0);
			top.size = new Vector3(build.size.x * TriggerCollSizeKoeff, TriggerCollSize, build.size.z * TriggerCollSizeKoeff);

			Bottom.gameObject.transform.localPosition = Vector3.zero;
			var bottom = Bottom.gameObject.GetComponent<BoxCollider>();
			bottom.center = new Vector3(0, -build.size.y / 2, 0);
			bottom.size = new Vector3(build.size.x * TriggerCollSizeKoeff, TriggerCollSize, build.size.z * TriggerCollSizeKoeff);
		}
	}
}
