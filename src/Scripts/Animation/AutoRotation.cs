/*
 * Spins the object about its own position around axis, by speed times speedMultiplier degrees per
 * second.
 */
using UnityEngine;

public class AutoRotation : MonoBehaviour
{
    public float speed = 1;

    [HideInInspector]
    public float speedMultiplier = 1;

    public Vector3 axis;

    private void Update()
    {
        transform.RotateAround(transform.position, axis, speed * Time.deltaTime * speedMultiplier);
    }
}
