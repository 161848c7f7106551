/*
 * Data that HairPhysic reads for one hair strand: its bone chain and an optional reference
 * transform for angle alignment.
 */
using System.Collections.Generic;
using UnityEngine;

public class Curl : MonoBehaviour
{
    public List<Transform> chain;
    public Transform alignMinAngleTransform;
}
