// Stand-in for Edy's Vehicle Physics' GroundMaterial: a ground's physic material.
using System;
using UnityEngine;

namespace EVP
{
    [Serializable]
    public class GroundMaterial
    {
        public PhysicMaterial physicMaterial;
    }
}
