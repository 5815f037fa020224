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
            var mid = stack.Pop();
            if (mid.GetComponent<MeshRenderer>() != null && mid.GetComponent<Collider>() == null)
            {
                mid.AddComponent<BoxCollider>();
                var info = mid.AddComponent<ObjectInfo>();
                info.objectRoot = root;
            }
            for (int i = 0; i != mid.transform.childCount; i++)
            {
                stack.Push(mid.transform.GetChild(i).gameObject);
            }
        }
    }
}
