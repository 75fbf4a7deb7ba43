/*
 * Keeps a name-to-prefab table of effects, takes pooled copies on request and tracks them so they
 * can all be faded out together. Start must have run, setting Singleton and dict, before GetFx or
 * ClearedFX is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class FxUI : MonoBehaviour {

    public static FxUI Singleton;
    public Transform root;
    Dictionary<string, GameObject> dict;
    public GameObject[] prefab;
    public List<GameObject> list;    
    void Start () {
        Singleton = this;
        dict = new Dictionary<string, GameObject>();
        // Keys are prefab names, so two prefabs with the same name make Dictionary.Add throw.
        for (int i = 0; i < prefab.Length; i++)
            dict.Add(prefab[i].name, prefab[i]);

	}
    public static GameObject GetFx(string type, Vector3 position)
    {
        if (!Singleton.dict.ContainsKey(type))
        {
            Debug.Log("no fx in reference for this type..." + type);
            return null;
        }

        GameObject go = PoolObject.GetPoolItem(Singleton.dict[type]);
        
        go.transform.SetParent(Singleton.root, false);
        go.transform.position = position;
        // Starts at 5x, the same size FxScript shrinks from.
        go.transform.localScale = Vector3.one * 5;
        go.SetActive(true);

        if (Singleton.list == null)
            Singleton.list = new List<GameObject>();

        Singleton.list.Add(go);

        return go;
    }
    public static void ClearedFX()
    {
        if (Singleton.list == null)
            Singleton.list = new List<GameObject>();

        // Each tracked effect needs an FxScript in its children, and that script destroys its
        // target once the fade ends.
        for (int i = 0; i < Singleton.list.Count; i++)
            Singleton.list[i].GetComponentInChildren<FxScript>().FadeOut();

          

        Singleton.list.Clear();
        
    }
}
