using UnityEngine;

public partial class BodyRollVisualHack : MonoBehaviour
{
    private void Start()
    {
        // Taken from a marker object instead of being computed from colliders.
        _rigidbody.centerOfMass = _centerOfMass.transform.localPosition;
    }

    void Update()
    {
        _target.transform.position = _source.position;
        _target.transform.rotation = _source.rotation;
    }
}
