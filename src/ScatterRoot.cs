using UnityEngine;

public partial class ScatterRoot : MonoBehaviour
{
    private void Awake()
    {
        // Empties the scattered-object list on load so entries do not carry over.
        scatteredObjects.Clear();
    }
}
