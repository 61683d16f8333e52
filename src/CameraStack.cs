using System.Collections.Generic;
using UnityEngine;

// Sits on the menu's main camera. Cameras pushed on the shared stack draw over it: the garage camera while it is shown.
public class CameraStack : MonoBehaviour
{
    public static readonly Stack<Camera> Cameras = new Stack<Camera>();

    public Camera TopCamera => Cameras.Count > 0 ? Cameras.Peek() : GetComponent<Camera>();

    // The stack goes with the menu's camera, as its scene unloads.
    private void OnDestroy() => Cameras.Clear();
}
