/*
 * Applies a marker's local position as the rigidbody's centre of mass once at start, then copies
 * the source transform's world position and rotation onto the target every frame.
 */
using UnityEngine;

public partial class BodyRollVisualHack : MonoBehaviour
{
    [SerializeField] private Rigidbody _rigidbody;
    [SerializeField] private Transform _centerOfMass;
    [SerializeField] private Transform _target;
    [SerializeField] private Transform _source;

    private void Start()
    {
        _rigidbody.centerOfMass = _centerOfMass.localPosition;
    }

    void Update()
    {
        _target.position = _source.position;
        _target.rotation = _source.rotation;
    }
}
