using UnityEngine;
using System.Collections.Generic;

namespace AlteDex
{
    /// <summary>
    /// Obsolete, use pooling manager instead.
    /// </summary>
    public partial class F3DPoolOld : MonoBehaviour
    {
        public static F3DPoolOld instance;

        public Transform[] poolItems;
        public int[] poolLength;
        public AudioClip[] audioPoolItems;
        public int[] audioPoolLength;
        public Transform audioSourcePrefab;

        private Dictionary<Transform, Transform[]> pool;
        private Dictionary<AudioClip, AudioSource[]> audioPool;

        // Use this for initialization
        void Start()
        {
            // Whichever pool runs Start last becomes the instance.
            instance = this;

            if (poolItems.Length > 0)
            {
                pool = new Dictionary<Transform, Transform[]>();                
                // poolLength is read in parallel with poolItems and needs at least as many
                // entries. A duplicate prefab makes Dictionary.Add throw.
                for (int p = 0; p < poolItems.Length; p++)
                {
                    // Total number of objects
                    Transform[] currentItems = new Transform[poolLength[p]];
                    // Create prefabs
                    for (int i = 0; i < poolLength[p]; i++)
                    {
                        // Every copy starts at the origin, inactive and parented under the pool,
                        // until Spawn claims it.
                        Transform currentItem = Instantiate(poolItems[p], Vector3.zero, Quaternion.identity);
                        // Turn off
                        currentItem.gameObject.SetActive(false);
                        // Make it children of this parent
                        currentItem.parent = this.transform;
                        // Cache it
                        currentItems[i] = currentItem;
                    }                    
                    // Add to the pool
                    pool.Add(poolItems[p], currentItems);                                        
                }
            }

            if (audioPoolItems.Length > 0)
            {                                
                // Cache audio fx
                audioPool = new Dictionary<AudioClip, AudioSource[]>();
                // audioPoolLength is read in parallel with audioPoolItems. A duplicate clip makes
                // Dictionary.Add throw.
                for (int a = 0; a < audioPoolItems.Length; a++)
                {
                    // Total number of audio fx
                    AudioSource[] currentAudioSources = new AudioSource[audioPoolLength[a]];
                    // Create prefabs
                    for (int p = 0; p < audioPoolLength[a]; p++)
                    {
                        // Create audio source
                        AudioSource currentAudioSource = Instantiate(audioSourcePrefab, Vector3.zero, Quaternion.identity).GetComponent<AudioSource>();
                        // The clip is assigned up front, so a source looked up by clip already
                        // carries it.
                        currentAudioSource.clip = audioPoolItems[a];
                        // Turn off                            
                        currentAudioSource.gameObject.SetActive(false);
                        // Make it children of this parent
                        currentAudioSource.transform.parent = this.transform;
                        // Cache it
                        currentAudioSources[p] = currentAudioSource;
                    }
                    // Add to the pool
                    audioPool.Add(audioPoolItems[a], currentAudioSources);
                }                
            }

        }

        /// <summary>
        /// Spawns an item from the pool
        /// </summary>
        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot, Transform parent)
        {
            // This throws KeyNotFoundException for a prefab that was never pooled. The first
            // inactive copy is reused.
            for (int i = 0; i < pool[prefab].Length; i++)
            {
                if (!pool[prefab][i].gameObject.activeSelf)
                {
                    Transform currentPoolItem = pool[prefab][i];
                    currentPoolItem.parent = parent;
                    currentPoolItem.position = pos;
                    currentPoolItem.rotation = rot;

                    //Turn on and call spawn                        
                    currentPoolItem.gameObject.SetActive(true);                    
                    // Broadcasting after activation matters, because inactive objects do not
                    // receive messages.
                    currentPoolItem.BroadcastMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
                    return currentPoolItem;
                }
            }
            // Every copy is active. The pool never grows, so callers must handle null.
            return null;
        }

        /// <summary>
        /// Works like Spawn but is keyed by clip. It neither sets rotation nor starts playback.
        /// </summary>
        public AudioSource SpawnAudio(AudioClip clip, Vector3 pos, Transform parent)
        {
            for (int i = 0; i < audioPool[clip].Length; i++)
            {
                if (!audioPool[clip][i].gameObject.activeSelf)
                {
                    AudioSource currentAudioSource = audioPool[clip][i];
                    currentAudioSource.transform.parent = parent;
                    currentAudioSource.transform.position = pos;

                    //Turn on and call spawn                        
                    currentAudioSource.gameObject.SetActive(true);
                    currentAudioSource.BroadcastMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
                    return currentAudioSource;
                }
            }
            // Every source for this clip is active.
            return null;
        }

        /// <summary>
        /// Returns an item to the pool
        /// </summary>
        public void Despawn(Transform item)
        {
            // Broadcasting must come before deactivation so receivers still get OnDespawned. The
            // object goes back under the pool, so it outlives the parent it was spawned under.
            item.BroadcastMessage("OnDespawned", SendMessageOptions.DontRequireReceiver);
            // Turn off object
            item.gameObject.SetActive(false);
            item.parent = this.transform;
        }

    }
}
