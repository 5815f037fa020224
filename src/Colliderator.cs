/*
 * Walks a GameObject hierarchy iteratively with a stack. Each object that has a MeshRenderer but
 * no Collider gets a BoxCollider plus an ObjectInfo pointing back at the root.
 */
using System.Collections.Generic;
using UnityEngine;

public class Colliderator
{
    public static void Colliderify(GameObject root)
    {
        var stack = new Stack<GameObject>();
        stack.Push(root);
        while (stack.Count != 0)
        {
            var current = stack.Pop();
            if (current.GetComponent<MeshRenderer>() != null && current.GetComponent<Collider>() == null)
            {
                // Objects that already have any Collider are skipped, so calling this again on the
                // same hierarchy adds nothing twice.
                current.AddComponent<BoxCollider>();
                var info = current.AddComponent<ObjectInfo>();
                info.objectRoot = root;
            }
            for (int i = 0; i != current.transform.childCount; i++)
            {
                stack.Push(current.transform.GetChild(i).gameObject);
            }
        }
    }
}
