/*
 * Data for one zone: its range, the enter and exit callbacks that InteractionController invokes on
 * crossings, and an optional tag.
 */
using UnityEngine;
using UnityEngine.Events;

public class ProximityZone
{
    public delegate void ProximityZoneEnterHandler();
    public delegate void ProximityZoneExitHandler();

    public float range;
    public ProximityZoneEnterHandler onProximityZoneEnter;
    public ProximityZoneExitHandler onProximityZoneExit;
    public string tag;
}
