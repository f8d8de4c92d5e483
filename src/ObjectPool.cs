/*
 * Hands out deactivated copies of a prefab, creating them five at a time whenever the stack runs
 * empty. It takes them back by deactivating them and parenting them under the pool. The prefab
 * must carry a PoolableObject, which every method uses without a null check.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

public class ObjectPool : MonoBehaviour {
    private const int kNumToAllocate = 5;
    private const bool kAutoActive = true;

    public GameObject prefab;

    private readonly Stack<GameObject> objects = new Stack<GameObject>();

    void Awake() {
		GrowPool(kNumToAllocate);
    }

    public GameObject Get() {
		if (objects.Count == 0) {
            GrowPool(kNumToAllocate);   
        }

		GameObject obj = objects.Pop();
		obj.SetActive(true);

		PoolableObject poolableObject = obj.GetComponent<PoolableObject>();
		poolableObject.objectPool = this;
		poolableObject.isInPool = false;

		// Detaches the object from the pool so the caller gets a root-level object.
		obj.transform.parent = null;
		return obj;
    }

    void GrowPool(int number) {
        for (int i = 0; i < number; ++i) {
            GameObject obj = Instantiate(prefab) as GameObject;
			PoolableObject poolableObject = obj.GetComponent<PoolableObject>();
            obj.name = prefab.name + "_" + obj.GetInstanceID();
            Return(obj);
			poolableObject.isInPool = true;
		}
    }

    public void Return(GameObject obj) {
        PoolableObject poolableObject = obj.GetComponent<PoolableObject>();
        
        // A second return of the same object is ignored, so it is never pushed twice.
        if (poolableObject.isInPool) {
            return;
        }
        
        obj.gameObject.SetActive(false);
        obj.transform.parent = transform;

        poolableObject.isInPool = true;
        objects.Push(obj);
    }
}
