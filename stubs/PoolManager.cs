// Stand-in for PathologicalGames' PoolManager: named spawn pools that hand out clones of prefabs
// and take them back, reusing despawned clones.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
    public static class PoolManager
    {
        /// <summary>Every SpawnPool registers itself here under its poolName on Awake.</summary>
        public static readonly Dictionary<string, SpawnPool> Pools = new Dictionary<string, SpawnPool>();
    }

    public class SpawnPool : MonoBehaviour
    {
        /// <summary>Seconds a spawned particle system stays out before it goes back to the pool.</summary>
        const float PARTICLE_LIFETIME = 2f;

        public string poolName = "PoolMain";

        readonly Dictionary<Transform, List<Transform>> despawned = new Dictionary<Transform, List<Transform>>();
        readonly HashSet<Transform> spawned = new HashSet<Transform>();

        void Awake()
        {
            PoolManager.Pools[poolName] = this;
        }

        void OnDestroy()
        {
            SpawnPool registered;
            if (PoolManager.Pools.TryGetValue(poolName, out registered) && registered == this)
            {
                PoolManager.Pools.Remove(poolName);
            }
        }

        public Transform Spawn(Transform prefab)
        {
            return Spawn(prefab, prefab.localPosition, prefab.localRotation, null);
        }

        public Transform Spawn(Transform prefab, Transform parent)
        {
            return Spawn(prefab, prefab.localPosition, prefab.localRotation, parent);
        }

        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot)
        {
            return Spawn(prefab, pos, rot, null);
        }

        /// <summary>A despawned clone of the prefab if there is one, else a new clone; active.</summary>
        public Transform Spawn(Transform prefab, Vector3 pos, Quaternion rot, Transform parent)
        {
            List<Transform> free;
            if (!despawned.TryGetValue(prefab, out free))
            {
                free = new List<Transform>();
                despawned[prefab] = free;
            }
            free.RemoveAll(t => t == null);

            Transform inst;
            if (free.Count > 0)
            {
                inst = free[free.Count - 1];
                free.RemoveAt(free.Count - 1);
            }
            else
            {
                inst = ((GameObject)Instantiate(prefab.gameObject)).transform;
                inst.name = prefab.name + "(Clone)";
                inst.gameObject.AddComponent<SpawnPoolItem>().prefab = prefab;
            }
            inst.parent = parent != null ? parent : transform;
            inst.position = pos;
            inst.rotation = rot;
            spawned.Add(inst);
            inst.gameObject.SetActive(true);
            return inst;
        }

        /// <summary>Particle systems go back to the pool by themselves after a short while.</summary>
        public ParticleSystem Spawn(ParticleSystem prefab, Vector3 pos, Quaternion rot)
        {
            Transform inst = Spawn(prefab.transform, pos, rot, null);
            StartCoroutine(DespawnLater(inst, PARTICLE_LIFETIME));
            return inst.GetComponent<ParticleSystem>();
        }

        System.Collections.IEnumerator DespawnLater(Transform inst, float seconds)
        {
            yield return new WaitForSeconds(seconds);
            if (inst != null && IsSpawned(inst))
            {
                Despawn(inst);
            }
        }

        /// <summary>Deactivates the clone and puts it back under the pool for reuse.</summary>
        public void Despawn(Transform instance)
        {
            if (instance == null || !spawned.Remove(instance))
            {
                return;
            }
            instance.gameObject.SetActive(false);
            instance.parent = transform;
            SpawnPoolItem item = instance.GetComponent<SpawnPoolItem>();
            if (item != null && item.prefab != null)
            {
                despawned[item.prefab].Add(instance);
            }
        }

        public bool IsSpawned(Transform instance)
        {
            return instance != null && spawned.Contains(instance);
        }
    }

    /// <summary>Marks a clone with the prefab it came from.</summary>
    public class SpawnPoolItem : MonoBehaviour
    {
        public Transform prefab;
    }
}
