/*
 * Coordinates a set of child RainBox volumes, handing them premade meshes in turn and keeping them
 * near a camera. Whenever the camera has moved more than areaSize along x since the last move, the
 * boxes with the lowest x are shifted toward +x. Init runs from Start and needs at least one
 * RainBox child. Without a camera the component disables itself, so no repositioning happens.
 * RainBox copies minYPosition, areaHeight and fallingSpeed once when it starts, and reads
 * rotationSpeed every frame.
 */
using UnityEngine;

namespace OBDEZA
{
    partial class RainManager : MonoBehaviour
    {
        public float minYPosition;
        public float areaSize;
        public float areaHeight;
        public float fallingSpeed;
        public float rotationSpeed;
        public float particleSize;
        public float flakeRandom;
        public int numberOfParticles;
        public Mesh[] preGennedMeshes;

        [SerializeField] private Camera _camera;

        /// <summary>
        /// Running counter for the round-robin in GetPreGennedMesh; it is never reset.
        /// </summary>
        private int preGennedIndex;
        private RainBox[] _boxes;
        private Vector3 _lastCameraPosition;
        /// <summary>
        /// Camera travel along x that triggers ReplaceSnow; Init sets it to areaSize.
        /// </summary>
        private float _distanceToReplaceSnow;
        /// <summary>
        /// Stays false when Init returns early for lack of boxes, which keeps Update idle.
        /// </summary>
        private bool _isTrackingCamera;

        // Use this for initialization
        public void Start()
        {
            Init();
        }

        void Init()
        {
            _boxes = GetComponentsInChildren<RainBox>();
            // With no boxes Init returns before enabling tracking.
            if (_boxes.Length == 0)
            {
                Debug.LogError("WTF?! I am a rain manager and I have no rain boxes. Come on!");
                return;
            }

            // Disabling stops Update, which reads _camera, from ever running.
            if (_camera == null)
            {
                enabled = false;
            } else
            {
                _lastCameraPosition = _camera.transform.position;
                _distanceToReplaceSnow = areaSize;
            }

            _isTrackingCamera = true;
        }

        public Mesh GetPreGennedMesh()
        {
            // Hands out meshes in turn: with three meshes, successive calls return 0, 1, 2, 0 and
            // so on. At least one mesh is required, because a modulo by a zero length throws.
            return preGennedMeshes[preGennedIndex++ % preGennedMeshes.Length];
        }

        Mesh CreateMesh()
        {
            Mesh m = new Mesh();
            Vector3 cameraRight = Camera.main.transform.right;
            Vector3 cameraUp = Vector3.up;
            int numFlakes = numberOfParticles;
            Vector3[] verts = new Vector3[4 * numFlakes];
            Vector2[] uvs = new Vector2[4 * numFlakes];
            Vector2[] uvs2 = new Vector2[4 * numFlakes];
            Vector3[] normals = new Vector3[4 * numFlakes];
            int[] tris = new int[6 * numFlakes];
            for (int i = 0; i < numFlakes; i++)
            {
                int vi = i * 4;
                int ti = i * 6;

                Vector3 pos;
                pos.x = areaSize * (Random.value - 0.5f);
                pos.y = areaHeight * Random.value;
                pos.z = areaSize * (Random.value - 0.5f);

                float rand = Random.value;
                float width = particleSize + rand * flakeRandom;
                float height = particleSize + rand * flakeRandom;
                verts[vi] = cameraRight * width + cameraUp * height;
                verts[vi + 1] = cameraRight * width - cameraUp * height;
                verts[vi + 2] = cameraRight * width + cameraUp * height;
                verts[vi + 3] = cameraRight * width - cameraUp * height;

                Quaternion quaternion = Quaternion.Euler(Random.Range(0, 360), Random.Range(0, 360), Random.Range(0, 360));
                Matrix4x4 rotation = Matrix4x4.TRS(Vector3.zero, quaternion, Vector3.one);
                verts[vi] = rotation * verts[vi];
                verts[vi + 1] = rotation * verts[vi + 1];
                verts[vi + 2] = rotation * verts[vi + 2];
                verts[vi + 3] = rotation * verts[vi + 3];

                verts[vi] = pos - verts[vi];
                verts[vi + 1] = pos + verts[vi + 1];
                verts[vi + 2] = pos + verts[vi + 2];
                verts[vi + 3] = pos - verts[vi + 3];

                normals[vi] = -Camera.main.transform.forward;
                normals[vi + 1] = -Camera.main.transform.forward;
                normals[vi + 2] = -Camera.main.transform.forward;
                normals[vi + 3] = -Camera.main.transform.forward;

                uvs[vi] = new Vector2(0, 0);
                uvs[vi + 1] = new Vector2(1, 0);
                uvs[vi + 2] = new Vector2(1, 1);
                uvs[vi + 3] = new Vector2(0, 1);

                //Random uv2 ( texture frame )

                uvs2[vi] = new Vector2(Random.Range(-2, 2) * 4, Random.Range(-1, 1) * 1);
                uvs2[vi + 1] = new Vector2(uvs2[vi].x, uvs2[vi].y);
                uvs2[vi + 2] = new Vector2(uvs2[vi].x, uvs2[vi].y);
                uvs2[vi + 3] = new Vector2(uvs2[vi].x, uvs2[vi].y);

                //First triangle
                tris[ti] = vi;
                tris[ti + 1] = vi + 1;
                tris[ti + 2] = vi + 2;
                //Second triangle
                tris[ti + 3] = vi;
                tris[ti + 4] = vi + 2;
                tris[ti + 5] = vi + 3;
            }
            m.vertices = verts;
            m.triangles = tris;
            m.normals = normals;
            m.uv = uvs;
            m.uv2 = uvs2;

            m.RecalculateBounds();
            return m;
        }

        void Update()
        {
            if (_boxes == null || !_isTrackingCamera) return;

            // Only horizontal movement counts, in either direction, measured from the camera
            // position at the last replacement.
            var travel = Mathf.Abs(_camera.transform.position.x - _lastCameraPosition.x);
            
            if (travel > _distanceToReplaceSnow)
            {
                // The reference point is updated first, so the next trigger needs another areaSize
                // of travel from here.
                _lastCameraPosition = _camera.transform.position;
                ReplaceSnow();
            }
        }

        private void ReplaceSnow()
        {
            Debug.Log("Replacing!");
            var progress = float.MinValue;
            var rearBoxPosition = Vector3.zero;
            // Picks the box with the largest camera.x minus box.x, which is the lowest x; progress
            // starts at float.MinValue so the first box always wins at first.
            for (int i = 0; i < _boxes.Length; i++)
            {
                var x = _camera.transform.position.x - _boxes[i].transform.position.x;
                if (x > progress)
                {
                    progress = x;
                    rearBoxPosition = _boxes[i].transform.position;
                }
            }
            for (int i = 0; i < _boxes.Length; i++)
            {
                // Every box that shares that x within 0.1 moves, so a whole column moves together.
                if (Mathf.Abs(rearBoxPosition.x - _boxes[i].transform.position.x) < 0.1f)
                {
                    var newPos = _boxes[i].transform.position;
                    // The shift is areaSize times half the box count, using integer division: with
                    // areaSize 10, 6 boxes move 30 units and 5 boxes move 20. It is always toward
                    // +x, whichever way the camera went.
                    newPos.x += areaSize * (_boxes.Length / 2);
                    _boxes[i].transform.position = newPos;
                }
            }
        }

        private void StopTracking()
        {
            _isTrackingCamera = false;
        }
    }
}
