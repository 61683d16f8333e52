/*
 * Keeps a static list of the enabled instances, each exposing a serialized color, and records the
 * frame of the last list change.
 */
using UnityEngine;

using System.Collections.Generic;

public partial class FlareProxy : MonoBehaviour
{
    public static List<FlareProxy> Instances { get; private set; }

    [SerializeField] private Color32 _color;

    public static int InstanceListTimestamp { get; private set; }

    static FlareProxy()
    {   
        Instances = new List<FlareProxy>();
    }

    void OnEnable()
    {
        Instances.Add(this);
        // Readers can compare this frame count to tell whether the list changed since they last
        // looked.
        InstanceListTimestamp = Time.frameCount;
    }

    void OnDisable()
    {
        Instances.Remove(this);
        InstanceListTimestamp = Time.frameCount;
    }

    public Color32 GetColor()
    {
        return _color;
    }
}
