/*
 * Destroys its own game object `time` seconds after Start (0.5 by default).
 */
using UnityEngine;

public class AutoDestroy : MonoBehaviour
{

    public float time = 0.5f;

    void Start()
    {
        Destroy(gameObject, time);
    }
}
