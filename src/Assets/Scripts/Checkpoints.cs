/*
 * Trigger checkpoints that, when an object tagged Player enters, store their position as the
 * static lastCheckPoint and disable themselves. Names kept in registeredPoints make a recreated
 * checkpoint start disabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class CheckPoint : MonoBehaviour
{
    public static List<string> registeredPoints = new List<string>();

    public static CheckPointData lastCheckPoint;

    void Start()
    {
        // Matching is by object name, so two checkpoints sharing a name count as one.
        if (registeredPoints.Contains(gameObject.name))
            gameObject.SetActive(false);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.tag == "Player")
        {
            lastCheckPoint = new CheckPointData();
            lastCheckPoint.position = transform.position;
            registeredPoints.Add(gameObject.name);
            gameObject.SetActive(false);
        }
    }
}


[System.Serializable]
public class CheckPointData
{
    public Vector3 position;
}
