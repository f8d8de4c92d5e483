/*
 * Spins the object about its local Z axis by speed × 0.1 degrees every frame.
 */
using UnityEngine;

public class SkyDomeRotator : MonoBehaviour
{
    [Range(-1f,1f)]
    public float speed;

    private void Update()
    {
        transform.Rotate(0, 0, speed * 0.1f);
    }
}
