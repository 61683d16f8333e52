using UnityEngine;

public partial class BodyRollVisualHack : MonoBehaviour
{
    [SerializeField] private Rigidbody _rigidbody;
    [SerializeField] private Transform _centerOfMass;
    [SerializeField] private Transform _target;
    [SerializeField] private Transform _source;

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
