/*
 * Keeps named pools of inactive prefab copies so callers can reuse objects instead of
 * instantiating each time. The pools live in one static dictionary keyed by prefab name. Each
 * entry's PoolStruct holds the prefab and its copies, which are parented under a scene object
 * named from the prefab. CreatePool adds copies, and GetPoolItem hands out the next inactive one,
 * growing the pool by two when none is free. CleanPool and DestroyPool drop entries. Items come
 * back still inactive, so the caller activates them and deactivates them to give them back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class PoolObject {
    public static Dictionary<string, PoolStruct> _dict = null;

    /// <summary>
    /// Creates the dictionary on first access, so members go through Dict rather than reading _dict
    /// directly.
    /// </summary>
    public static Dictionary<string, PoolStruct> Dict {
        get {
            if (_dict == null) {
                _dict = new Dictionary<string, PoolStruct>();
            }
            return _dict;
        }
    }

    /// <summary>
    /// Calling this again for a name already present adds count more copies to the same list;
    /// GetItem relies on this to grow a full pool.
    /// </summary>
    public static void CreatePool (this GameObject prefab, int count = 5) {

        // Drops entries whose prefab has been destroyed, so a new prefab can reuse the name.
        CleanPool();

        // Copies of one prefab share a parent that is found or made by name, so repeated calls add
        // to the same parent.
        GameObject poolParent = GameObject.Find("POOL: " + prefab.name);
        if (poolParent == null) {
            poolParent = new GameObject("POOL: " + prefab.name);
        }

        if (Dict.ContainsKey(prefab.name)) {
        } else {
            Dict.Add(prefab.name, new PoolStruct(prefab));
        }

        for (int i = 0; i < count; i++) {
            GameObject go = GameObject.Instantiate(prefab);
            go.transform.SetParent(poolParent.transform, false);
            // Copies start inactive, which is what marks them as free for GetItem.
            go.SetActive(false);

            Dict[prefab.name].list.Add(go);
        }
    }

    public static void TryCreatePool (this GameObject prefab, int count = 5) {
        if (Dict.ContainsKey(prefab.name)) {

        } else {
            CreatePool(prefab, count);
        }
    }

    /// <summary>
    /// An unknown key gives null rather than creating a pool, unlike the GameObject overload.
    /// </summary>
    public static GameObject GetPoolItem (this string key) {
        if (Dict.ContainsKey(key) == false) {
            return null;
        }

        return Dict[key].GetItem();
    }

    /// <summary>
    /// An unknown prefab gets a pool of three copies, made on first request.
    /// </summary>
    public static GameObject GetPoolItem (this GameObject prefab_key) {
        if (prefab_key != null) {
            if (!Dict.ContainsKey(prefab_key.name)) {
                CreatePool(prefab_key, 3);
            }
        }

        return Dict[prefab_key.name].GetItem();
    }

    /// <summary>
    /// Keys are gathered first and removed afterwards, because a dictionary can't be changed while
    /// it is being enumerated. The null test also matches prefabs Unity has destroyed.
    /// </summary>
    public static void CleanPool () {
        List<string> list = new List<string>();

        foreach (var o in Dict) {
            if (o.Value.prefab == null) {
                list.Add(o.Key);
            }
        }

        foreach (string key in list) {
            Dict.Remove(key);
        }

        list = null;
    }

    /// <summary>
    /// Destroys each pool's copies and its parent object, then empties the dictionary.
    /// </summary>
    public static void DestroyPool () {
        foreach (var o in Dict) {
            o.Value.DestoryList();
        }
        Dict.Clear();
    }

    public class PoolStruct {

        public GameObject prefab;
        public List<GameObject> list;
        /// <summary>
        /// Slot where the next search starts; it is set to the slot last handed out.
        /// </summary>
        public int index = 0;

        public PoolStruct (GameObject prefab) {
            this.prefab = prefab;
            list = new List<GameObject>();
            index = 0;
        }

        /// <summary>
        /// Scans every slot once, starting at index and wrapping around; for example, with four
        /// items and index 3 it checks 3, 0, 1, 2. Destroyed items are removed along the way, and
        /// the first inactive item is returned, still inactive. If all items are active, two copies
        /// are added and the lookup is rerun, which then finds one of the new copies.
        /// </summary>
        public GameObject GetItem () {
            int i = index;
            for (int index = 0; index < list.Count; ++index) {
                i = (this.index + index) % list.Count;

                if (list[i] == null) {
                    list.RemoveAt(i);
                    // RemoveAt shifts later items down, so the loop counter steps back to keep the
                    // count of remaining items right, and a start past the removed item moves with
                    // its item.
                    --index;
                    if (i < this.index) --this.index;
                }
                else if (list[i].activeSelf == false) {
                    this.index = i;
                    return list[i];
                }
            }

            PoolObject.CreatePool(prefab, 2);
            return PoolObject.GetPoolItem(prefab);
        }

        /// <summary>
        /// Destroys the copies that still exist, then destroys the pool's parent object if the
        /// prefab still exists to supply its name.
        /// </summary>
        public void DestoryList () {
            for (int i = 0; i < list.Count; i++) {
                if (list[i] != null) {
                    GameObject.Destroy(list[i]);
                }
            }

            list = null;

            if (prefab != null) {
                GameObject poolParent = GameObject.Find("POOL: " + prefab.name);
                if (poolParent != null) {
                    UnityEngine.Object.Destroy(poolParent);
                }
            }
        }
    }
}
