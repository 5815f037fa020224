/*
 * Maps Unity primitive types to "prim/" mime strings and back through two dictionaries that must
 * stay exact inverses, and names the mime type for models.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ObjectTypes
{
    private static readonly Dictionary<PrimitiveType, string> modelMimeTypes = new Dictionary<PrimitiveType, string>
    {
        { PrimitiveType.Cube, "prim/box" },
        { PrimitiveType.Sphere, "prim/sphere" },
        { PrimitiveType.Cylinder, "prim/cylinder" },
    };
    private static readonly Dictionary<string, PrimitiveType> modelPrimTypes = new Dictionary<string, PrimitiveType>
    {
        { "prim/box", PrimitiveType.Cube },
        { "prim/sphere", PrimitiveType.Sphere },
        { "prim/cylinder", PrimitiveType.Cylinder },
    };

    /// <summary>
    /// Any primitive outside Cube, Sphere and Cylinder, such as Capsule, Plane or Quad, throws
    /// KeyNotFoundException.
    /// </summary>
    public static string GetMimeTypeForPrimType(PrimitiveType primitiveType)
    {
        return modelMimeTypes[primitiveType];
    }

    public static PrimitiveType GetPrimTypeForMimeType(string modelMimeType)
    {
        // Matching is exact and case-sensitive; an unknown string throws KeyNotFoundException.
        return modelPrimTypes[modelMimeType];
    }

    public static string GetMimeTypeForModel()
    {
        return "model/gltf";
    }
}
