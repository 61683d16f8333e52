// Stand-in for the force-field asset's mobile script: the material it draws the bubble with.
using UnityEngine;

public class ForceFieldMobile : MonoBehaviour
{
    public Material mat;
}
