/*
 * Awake empties the static list shared by all instances, so each new root starts with an empty
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class ScatterRoot : MonoBehaviour
{
    public static readonly List<GameObject> scatteredObjects = new List<GameObject>();

    private void Awake()
    {
        scatteredObjects.Clear();
    }
}
