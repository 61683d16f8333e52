// Stand-in for the Blur Behind image-effect asset: the viewport its blurred background samples, scoped to a camera's render.
using UnityEngine;

public static class BlurBehind
{
    static BlurBehind() => Engine.Resetting += ResetViewport;

    /// <summary>The part of the screen the blur is taken from, in viewport coordinates.</summary>
    public static Rect viewport { get; private set; } = new Rect(0f, 0f, 1f, 1f);

    /// <summary>Takes the viewport of the camera that is rendering.</summary>
    public static void SetViewport()
    {
        if (Camera.current != null) viewport = Camera.current.rect;
    }

    public static void ResetViewport() => viewport = new Rect(0f, 0f, 1f, 1f);
}
