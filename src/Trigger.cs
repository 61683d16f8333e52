/*
 * Re-raises Unity's trigger enter, stay and exit callbacks as C# events so other scripts can
 * subscribe to them.
 */
using System;
using UnityEngine;

public class Trigger : MonoBehaviour
{
    /// <summary>
    /// Each event starts with an empty handler, so it can be raised without a null check even when
    /// no one has subscribed.
    /// </summary>
    public event Action<Collider> OnEnter = c => { };
    public event Action<Collider> OnStay = c => { };
    public event Action<Collider> OnExit = c => { };

    private void OnTriggerEnter(Collider collider)
    {
        OnEnter(collider);
    }

    private void OnTriggerStay(Collider collider)
    {
        OnStay(collider);
    }

    private void OnTriggerExit(Collider collider)
    {
        OnExit(collider);
    }
}
