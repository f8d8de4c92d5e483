/*
 * Trigger relay. When a collider tagged Water or Terrain enters, it raises the matching event with
 * the point on that collider's bounds nearest to this object. Other tags, and events with no
 * subscribers, are ignored.
 */
using System;
using UnityEngine;

public class HitGroundDetector : MonoBehaviour
{
    public event Action<Vector3> OnHitWater;
    public event Action<Vector3> OnHitTerrain;

    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("Water"))
        {
            if (OnHitWater != null)
            {
                OnHitWater(other.ClosestPointOnBounds(transform.position));
            }
        }
        else if (other.gameObject.CompareTag("Terrain"))
        {
            if (OnHitTerrain != null)
            {
                OnHitTerrain(other.ClosestPointOnBounds(transform.position));
            }
        }
    }
}
