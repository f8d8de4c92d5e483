/*
 * Tracks the issuing pool and whether the object sits in it.
 */
using UnityEngine;

public class PoolableObject : MonoBehaviour {
    public ObjectPool objectPool { get; set; }
    public bool isInPool { get; set; }
}
