/*
 * Links a collider-bearing object back to its hierarchy root; Colliderator sets it.
 */
using UnityEngine;

public class ObjectInfo : MonoBehaviour
{
    public GameObject objectRoot;
}
