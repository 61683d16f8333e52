using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class CameraStackExtensions
{
    // Takes a camera out wherever it stands in the stack; the others keep their order.
    public static void RemoveCamera(this Stack<Camera> stack, Camera camera)
    {
        var rest = stack.Where(c => c != camera).Reverse().ToList();
        stack.Clear();
        rest.ForEach(stack.Push);
    }
}
