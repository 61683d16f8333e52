// Stand-in for PUN's InputToEvent: the object under the pointer, which the host sets as the pointer's hit.
using UnityEngine;

public class InputToEvent : MonoBehaviour
{
    public static GameObject goPointedAt { get; internal set; }
}
