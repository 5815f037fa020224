/*
 * Does two jobs each frame. First, a left-button release that is not over UI casts a ray from the
 * main camera up to 10000 units and reports the hit WorldObject, or null, to that object and to
 * the listeners. Second, once an object tagged Player exists, it measures the distance from the
 * player to every active child of objects against each of that child's proximity zones.
 * proximities remembers which zones each WorldObject currently has the player inside, so enter and
 * exit fire once per crossing rather than every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using static ProximityZone;

public class InteractionController : MonoBehaviour
{
    [SerializeField] private Transform objects;
    private readonly List<IObjectInteractionListener> listeners = new List<IObjectInteractionListener>();
    private readonly Dictionary<WorldObject, List<ProximityZone>> proximities = new Dictionary<WorldObject, List<ProximityZone>>();
    private Transform player = null;

    public void AddObjectInteractionListener(IObjectInteractionListener listener)
    {
        listeners.Add(listener);
    }

    public void RemoveObjectInteractionListener(IObjectInteractionListener listener)
    {
        listeners.Remove(listener);
    }

    public void Update()
    {
        if (Input.GetMouseButtonUp(0))
        {
            // Clicks over UI are dropped entirely: no selection and no null event.
            if (EventSystem.current.IsPointerOverGameObject())
            {
                return;
            }
            WorldObject obj = null;
            var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            if (Physics.Raycast(ray, out RaycastHit hit, 10000f))
            {
                // Only a WorldObject on the collider's own GameObject counts; a child collider
                // whose WorldObject sits on a parent yields null.
                obj = hit.collider.gameObject.GetComponent<WorldObject>();
            }

            if (obj != null)
            {
                Debug.Log("INTERACTION_CONTROLLER CLICKED " + obj.name);
                obj.OnObjectSelected();
                FireOnObjectSelected(obj);
            } else {
                Debug.Log("INTERACTION_CONTROLLER CLICKED none");
                // Listeners receive null for a click on nothing or on an object without a
                // WorldObject.
                FireOnObjectSelected(null);
            }
        }

        if (player == null)
        {
            // The tag lookup repeats every frame until a player is found; if that object is
            // destroyed, Unity's null check makes player null again and the lookup resumes.
            var playerGO = GameObject.FindGameObjectWithTag("Player");
            if (playerGO != null)
            {
                player = playerGO.transform;
            }
        }


        // Call proximity zone events
        if (player != null)
        {
            for (int i = 0; i != objects.childCount; i++)
            {
                var child = objects.GetChild(i);
                // Inactive children are skipped but keep their zone state, so deactivating an
                // object fires no exit.
                if (child.gameObject.activeSelf)
                {
                    var wo = child.GetComponent<WorldObject>();
                    List<ProximityZone> woproxes;
                    if (!proximities.TryGetValue(wo, out woproxes))
                    {
                        woproxes = new List<ProximityZone>();
                        proximities.Add(wo, woproxes);
                    }

                    // Measured between transform positions (pivots), not bounds.
                    float distance = Vector3.Distance(child.position, player.position);
                    foreach (var prox in wo.proximityZones)
                    {
                        // The comparisons are strict: with range 5 and the player at 4.9, then
                        // 5.0, then 5.1, entry fires at 4.9, nothing happens at 5.0 and exit fires
                        // at 5.1.
                        if (distance < prox.range && !woproxes.Contains(prox))
                        {
                            Debug.Log($"INTERACTION_CONTROLLER proximity zone entered {child.name} {prox}");
                            woproxes.Add(prox);
                            // The zone's own handler runs on every crossing; listeners are told
                            // only when tag is non-empty.
                            prox.onProximityZoneEnter();
                            if (prox.tag != null && prox.tag != "")
                            {
                                FireOnObjectProximityZoneEntered(wo, prox);
                            }
                        }
                        else if (distance > prox.range && woproxes.Contains(prox))
                        {
                            Debug.Log($"INTERACTION_CONTROLLER proximity zone exited {child.name} {prox}");
                            woproxes.Remove(prox);
                            prox.onProximityZoneExit();
                            if (prox.tag != null && prox.tag != "")
                            {
                                FireOnObjectProximityZoneExited(wo, prox);
                            }
                        }
                    }
                }
            }
        }
    }

    protected void FireOnObjectSelected(WorldObject o)
    {
        foreach (IObjectInteractionListener listener in listeners)
        {
            listener.OnObjectSelected(o);
        }
    }

    protected void FireOnObjectProximityZoneEntered(WorldObject o, ProximityZone z)
    {
        foreach (IObjectInteractionListener listener in listeners)
        {
            listener.OnObjectProximityZoneEntered(o, z);
        }
    }

    protected void FireOnObjectProximityZoneExited(WorldObject o, ProximityZone z)
    {
        foreach (IObjectInteractionListener listener in listeners)
        {
            listener.OnObjectProximityZoneExited(o, z);
        }
    }
}
