/*
 * Wraps each render of this camera in BlurBehind.SetViewport before and BlurBehind.ResetViewport
 * after.
 */
using UnityEngine;

[RequireComponent (typeof (Camera))]
[AddComponentMenu ("Image Effects/Blur Behind Viewport")]
[ExecuteInEditMode]
public class BlurBehindViewport : MonoBehaviour {
	void OnPreRender () {
		BlurBehind.SetViewport ();
	}
	void OnPostRender () {
		BlurBehind.ResetViewport ();
	}
}
