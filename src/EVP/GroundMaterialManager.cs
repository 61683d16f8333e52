/*
 * Finds the ground material entry bound to a physic material by linear search, returning the first
 * match or null if none matches.
 */
using UnityEngine;

namespace EVP
{
	public class GroundMaterialManager : MonoBehaviour
	{
        [Tooltip("Ground material reference list.")]
        public GroundMaterial[] groundMaterials;

		public GroundMaterial GetGroundMaterial(PhysicMaterial physicMaterial)
		{
			for(int i = 0, c = groundMaterials.Length; i<c; ++i)
			{
				if(groundMaterials[i].physicMaterial == physicMaterial)
				{
					return groundMaterials[i];
				}
			}

			return null;
		}
	}
}
