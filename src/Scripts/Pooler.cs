/*
 * Pools instances per prefab. Each Pool owns a container GameObject, a set of every instance it
 * created and a list of the free ones. GetObject reuses or creates an instance from a matching
 * pool, or opens a new pool. The CreateEffect variants place the result and arm a timed shutdown
 * on its PoolingObject. A coroutine ticks every instance's timer every 0.3 s of real time, then
 * prunes destroyed instances and drops pools whose container is gone. Instances rejoin their
 * pool's free list from PoolingObject.OnDisable.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Pooler : MonoBehaviour
{
    /// <summary>
    /// Capacity given to each pool this component creates. When every pool for a prefab is full and
    /// busy, GetObject opens another pool, so one prefab can have several pools.
    /// </summary>
    public int DefaultMaxSize = 20;
    private List<Pool> pools = new List<Pool>();

    /// <summary>
    /// Tick length in real seconds, and also the amount taken off each timer per tick. Example: a 2
    /// s lifetime reaches -0.1 on the 7th tick, so it fires after at least 2.1 s of real time.
    /// </summary>
    private float update_cooldown = 0.3f;

    private static Pooler instance;
    public static Pooler Instance => instance;

    /// <summary>
    /// The first instance becomes Instance; a duplicate destroys only this component.
    /// </summary>
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            Destroy(this);
        }

        
    }

    /// <summary>
    /// Restarted on every enable. OnDisable stops it, so timers freeze while the pooler is
    /// disabled.
    /// </summary>
    private void OnEnable()
    {
        StartCoroutine(TimersControl());
    }

    private void OnDisable()
    {
        StopAllCoroutines();

    }

    private IEnumerator TimersControl()
    {
        while (true)
        {
            yield return new WaitForSecondsRealtime(update_cooldown);

            // Every instance gets the tick, busy or free; CheckTimer does nothing unless a timed
            // action is armed.
            foreach (Pool pool in pools)
                foreach (PoolingObject obj in pool.objects)
                {
                    // Destroyed Unity objects compare equal to null, so instances destroyed
                    // elsewhere are skipped here.
                    if (obj != null) obj.CheckTimer(update_cooldown);
                }

            yield return new WaitForEndOfFrame();
            // Pruning runs outside the foreach loops above because it removes entries from pools
            // and their object sets, which would break enumeration.
            CheckEmptyPools();
        }
    }
    /// <summary>
    /// Collects doomed pools first and removes them afterwards, so the index loop over pools is not
    /// disturbed. Removing a Pool only drops it from the list; nothing is destroyed here.
    /// </summary>
    private void CheckEmptyPools()
    {
        // check destroyed effects
        List<Pool> needDelete = new List<Pool>();

        
        for (int i = 0; i < pools.Count; i++)
        {
            // Runs for every pool, so destroyed instances are pruned even in pools that are kept.
            pools[i].ClearNullReferences();

            // A pool is dropped only when its container GameObject has been destroyed.
            if (pools[i].poolContainer == null)
            {
                needDelete.Add(pools[i]);
            }
        }


        for (int i = 0; i < needDelete.Count; i++)
        {
            pools.Remove(needDelete[i]);
        }
    }

    public PoolingObject GetObject(GameObject prefab)
    {
        PoolingObject pooledObject = FreePoolsObject(prefab);

        // Reached when no pool for the prefab exists or all are full and busy. A fresh pool is
        // empty, so its GetFreeObject instantiates one, unless DefaultMaxSize is 0, in which case
        // null comes back.
        if (pooledObject == null)
        {
            Pool newPool = new Pool(prefab, DefaultMaxSize);
            pools.Add(newPool);
            return newPool.GetFreeObject(prefab);
        }

        return pooledObject;
    }

    /// <summary>
    ///     Prepare pool in front created 
    /// </summary>
    /// <param name="prefab"></param>
    internal void InitializePool(GameObject prefab)
    {
        // search for existed containers for this prefab

        foreach (Pool CurrentPool in pools)
        {
            // Pools whose container was destroyed are skipped, and only the first live pool for
            // the prefab is filled.
            if (CurrentPool.poolContainer != null)
                if (CurrentPool.originalRefPrefab == prefab)
                {
                    // FullGenerate stops at MaxSize. Example: with MaxSize 20 and 5 existing
                    // instances, it adds 15 and the remaining 5 calls return null.
                    CurrentPool.FullGenerate(prefab);
                    return;
                }
        }

        // do not create if some pool contains it

        Pool newPool = new Pool(prefab, DefaultMaxSize);
        // Filled before being listed, so the pool starts with DefaultMaxSize inactive, free
        // instances.
        newPool.FullGenerate(prefab);
        pools.Add(newPool);
    }


    public GameObject CreateEffect(GameObject prefab, Vector3 _position,
        Transform _parent = null, float _lifetime = 2f)
    {
        // A null prefab returns null before any pool is touched.
        if (prefab == null) return null;
        PoolingObject pooledObject = GetObject(prefab);

        // SetParent keeps the world transform, then the world position is set. A null parent moves
        // the instance to the scene root.
        pooledObject.gameObject.transform.SetParent(_parent);
        pooledObject.gameObject.transform.position = _position;

        // At 0 the object is disabled at once. Otherwise, once _lifetime has run out, its
        // ParticleSystem is stopped and it is disabled about half a second later.
        pooledObject.OffByTimerEffect(_lifetime);
        return pooledObject.gameObject;
    }

    /// <summary>
    /// Same as the first overload plus a world rotation; note that lifetime and parent come in the
    /// opposite order.
    /// </summary>
    public GameObject CreateEffect(GameObject prefab, Vector3 _position, Quaternion _rotation,
         float _lifetime = 2f, Transform _parent = null)
    {
        if (prefab == null) return null;
        PoolingObject pooledObject = GetObject(prefab);

        pooledObject.gameObject.transform.SetParent(_parent);
        pooledObject.gameObject.transform.position = _position;
        pooledObject.gameObject.transform.rotation = _rotation;

        pooledObject.OffByTimerEffect(_lifetime);
        return pooledObject.gameObject;
    }


    /// <summary>
    /// Only reparents, so the instance keeps the world position and rotation it last had.
    /// </summary>
    public GameObject CreateEffect(GameObject prefab, float _lifetime = 2f, Transform _parent = null)
    {
        if (prefab == null) return null;
        PoolingObject pooledObject = GetObject(prefab);

        pooledObject.gameObject.transform.SetParent(_parent);

        pooledObject.OffByTimerEffect(_lifetime);
        return pooledObject.gameObject;
    }

    /// <summary>
    /// Always detaches to the scene root before placing at pos.
    /// </summary>
    public GameObject CreateEffect(GameObject prefab, Vector3 pos, float _lifetime = 2f)
    {
        if (prefab == null) return null;
        PoolingObject pooledObject = GetObject(prefab);

        pooledObject.gameObject.transform.SetParent(null);
        pooledObject.gameObject.transform.position = pos;

        pooledObject.OffByTimerEffect(_lifetime);
        return pooledObject.gameObject;
    }

        /// <summary>
        /// Snaps the instance to the parent's origin with zero local rotation, so it moves with the
        /// parent while it lives.
        /// </summary>
        public GameObject CreateEffectLocal(GameObject prefab, Transform _parent, float _lifetime = 2f)
        {
            if (prefab == null) return null;
        var pooledObject = GetObject(prefab);

        pooledObject.gameObject.transform.SetParent(_parent);
        pooledObject.gameObject.transform.localPosition = Vector3.zero;
        pooledObject.gameObject.transform.localEulerAngles = Vector3.zero;

            pooledObject.OffByTimerEffect(_lifetime);

        return pooledObject.gameObject;
    }


    /// <summary>
    /// Scans pools in creation order and returns the first free or newly creatable instance from a
    /// live pool for this prefab. Null means every matching pool is full and busy, or none exists.
    /// </summary>
    private PoolingObject FreePoolsObject(GameObject prefab)
    {
        foreach (Pool CurrentPool in pools)
        {
            if (CurrentPool.poolContainer != null)
                if (CurrentPool.originalRefPrefab == prefab)
                {
                    PoolingObject foundObject = CurrentPool.GetFreeObject(prefab);
                    if (foundObject != null) return foundObject;

                }

        }
        return null;
    }


    /// <summary>
    /// Per-prefab store living only in Pooler's list. objects holds every instance it created;
    /// FreedObject holds inactive ones ready for reuse.
    /// </summary>
    public class Pool
    {
        public GameObject originalRefPrefab;

        public GameObject poolContainer;

        /// <summary>
        /// Cap on objects.Count. Both generators compare with ==, so creation stops at exactly this
        /// count.
        /// </summary>
        public int MaxSize = 10;
        public HashSet<PoolingObject> objects = new HashSet<PoolingObject>();

        public List<PoolingObject> FreedObject = new List<PoolingObject>();

        public Pool(GameObject prefab, int _MaxSize)
        {
            originalRefPrefab = prefab;
            MaxSize = _MaxSize;

            // The container is created at the scene root. Its name adds prefab.GetEntityId() to
            // the prefab name, so same-named prefabs get distinct containers.
            poolContainer = new GameObject();
            poolContainer.name = "Pool_" + originalRefPrefab.name + "_" + originalRefPrefab.GetEntityId();
        }

        /// <summary>
        /// Drops destroyed instances, which compare equal to null, from both collections. The set
        /// is filtered through a separate list because a HashSet cannot change while it is
        /// enumerated.
        /// </summary>
        public void ClearNullReferences()
        {
            List<PoolingObject> needDelete = new List<PoolingObject>();
            foreach (PoolingObject obj in objects)
            {
                if (obj == null) needDelete.Add(obj);
            }

            int j = 0;
            // Stepping j back after RemoveAt makes the element shifted into slot j get checked
            // too. Example: [a, null, null, b] removes index 1 twice and ends as [a, b].
            while (j < FreedObject.Count)
            {
                if (FreedObject[j] == null)
                {
                    FreedObject.RemoveAt(j);
                    j--;
                }
                j++;
            }

            for (int i = 0; i < needDelete.Count; i++)
            {
                objects.Remove(needDelete[i]);
            }
        }

        /// <summary>
        /// Destroys each live instance and empties both collections. The container GameObject is
        /// kept, so the pool can be refilled.
        /// </summary>
        public void ClearPool()
        {
            foreach (PoolingObject obj in objects)
            {
                if (obj != null) Object.Destroy(obj.gameObject);
            }
            FreedObject.Clear();
            objects.Clear();
        }

        /// <summary>
        /// Tops the pool up to MaxSize inactive instances, adopting the given prefab if it differs.
        /// </summary>
        public void FullGenerate(GameObject prefab)
        {
            if (originalRefPrefab != prefab) originalRefPrefab = prefab;
            for (int i = 0; i < MaxSize; i++)
            {
                PreGenerateObject(prefab);
            }
        }

        /// <summary>
        /// Creates an inactive, free instance under the container and lists it in both collections.
        /// Returns null once the pool holds MaxSize instances.
        /// </summary>
        private PoolingObject PreGenerateObject(GameObject prefab)
        {
            if (objects.Count == MaxSize) return null;

            GameObject newObj = Object.Instantiate(prefab);
            // Deactivated before PoolingObject is added, so that component's OnDisable does not
            // run now, and the instance enters FreedObject only once, below.
            newObj.SetActive(false);
            newObj.transform.SetParent(poolContainer.transform);
            // Reapplies the prefab's local scale in case reparenting adjusted it to keep the world
            // scale.
            newObj.transform.localScale = prefab.transform.localScale;
            PoolingObject comp = newObj.AddComponent<PoolingObject>();

            comp.free = true;
            comp.MyPool = this;
            comp.poolParent = poolContainer.transform;
            objects.Add(comp);
            FreedObject.Add(comp);

            return comp;
        }

        /// <summary>
        /// Like PreGenerateObject, but marked busy and kept out of FreedObject because it goes
        /// straight to a caller.
        /// </summary>
        private PoolingObject GenerateObject(GameObject prefab)
        {
            if (objects.Count == MaxSize) return null;

            GameObject newObj = Object.Instantiate(prefab);
            newObj.transform.SetParent(poolContainer.transform);
            newObj.transform.localScale = prefab.transform.localScale;
            PoolingObject comp = newObj.AddComponent<PoolingObject>();

            comp.free = false; 
            comp.MyPool = this;
            comp.poolParent = poolContainer.transform;
            objects.Add(comp);

            return comp;
        }
        /// <summary>
        /// будем считать что контейнер всегда пополняется
        /// </summary>
        /// <returns></returns>
        public PoolingObject GetFreeObject(GameObject prefab)
        {
            // Another prefab's request gets null. Otherwise the first usable free entry is
            // activated, marked busy and removed from FreedObject; a new one is created only when
            // none is usable.
            if (originalRefPrefab != prefab) return null;

            if (FreedObject.Count > 0)
            {
                for (int i = 0; i < FreedObject.Count; i++)
                {
                    PoolingObject cur = FreedObject[i];
                    // Destroyed entries are skipped but left for ClearNullReferences to remove.
                    if (cur != null && FreedObject[i] != null)
                    {
                        cur.gameObject.SetActive(true);
                        cur.free = false;
                        FreedObject.RemoveAt(i);
                        return cur;
                    }
                }
            }

            // No usable free entry, so the pool grows; this gives null when it already holds
            // MaxSize instances.
            PoolingObject newObj = GenerateObject(prefab);
            if (newObj == null) return null;
            newObj.free = false;
            newObj.gameObject.SetActive(true);
            return newObj;
        }
    }
}
