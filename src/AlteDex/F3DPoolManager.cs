/*
 * Keeps reusable copies of prefabs under one scene object, with a separate list for each prefab.
 * Spawn reuses the first inactive copy of a prefab, or makes a new copy if there is none. Despawn
 * deactivates a copy and parents it back under the pool so a later Spawn can pick it up again. The
 * lists only grow, because this code never destroys a copy.
 */
using System.Collections.Generic;
using UnityEngine;

namespace AlteDex
{
    /// <summary>
    /// A named pool of effect copies, registered in Pools under its name. Copies are made on demand and reused once
    /// despawned; spawned copies get OnSpawned, despawned ones OnDespawned.
    /// </summary>
    public class F3DPoolManager : MonoBehaviour
    {
        /// <summary>
        /// Entries are added in Awake, so a pool can only be looked up after its Awake has run. A
        /// later pool with the same name overwrites the earlier entry.
        /// </summary>
        public static readonly Dictionary<string, F3DPoolManager> Pools = new Dictionary<string, F3DPoolManager>();

        [SerializeField] private string _poolName = "GeneratedPool";

        private readonly Dictionary<Transform, List<Transform>> _items = new Dictionary<Transform, List<Transform>>();

        private void Awake()
        {
            Pools[_poolName] = this;
        }

        private void OnDestroy()
        {
            // Removes the entry only if it still points to this pool, so destroying a pool that
            // was overwritten leaves the newer one registered.
            if (Pools.ContainsKey(_poolName) && Pools[_poolName] == this)
                Pools.Remove(_poolName);
        }

        /// <summary>
        /// Adds one more inactive copy of the prefab to the pool.
        /// </summary>
        public void IncrementItemsCount(Transform prefab)
        {
            Items(prefab).Add(CreateCopy(prefab));
        }

        public Transform Spawn(Transform prefab, Vector3 position, Quaternion rotation)
        {
            var items = Items(prefab);
            // Skips null entries but leaves them in the list. Any inactive copy counts as free,
            // even one that other code deactivated.
            var item = items.Find(t => t != null && !t.gameObject.activeSelf);
            if (item == null)
            {
                item = CreateCopy(prefab);
                items.Add(item);
            }
            // Position and rotation are set before activation, so the copy never shows at its old
            // place.
            item.position = position;
            item.rotation = rotation;
            item.gameObject.SetActive(true);
            item.BroadcastMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
            return item;
        }

        public void Despawn(Transform item)
        {
            item.BroadcastMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
            item.gameObject.SetActive(false);
            // Reparenting brings the copy back under the pool even if it was moved elsewhere while
            // spawned. Nothing checks that the item came from this pool.
            item.SetParent(transform);
        }

        private List<Transform> Items(Transform prefab)
        {
            List<Transform> items;
            // Lists are keyed by the prefab's Transform, so every call with the same prefab shares
            // one list.
            if (!_items.TryGetValue(prefab, out items))
                _items[prefab] = items = new List<Transform>();
            return items;
        }

        private Transform CreateCopy(Transform prefab)
        {
            // New copies start inactive at the origin, and Spawn then places and activates them.
            var copy = Instantiate(prefab, Vector3.zero, Quaternion.identity);
            copy.gameObject.SetActive(false);
            copy.SetParent(transform);
            return copy;
        }
    }
}
