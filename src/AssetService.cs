/*
 * Holds collection metadata keyed by string, and asset metadata in a two-level string-keyed map,
 * both created empty.
 */
using System.Collections.Generic;
using UnityEngine;

public class AssetService : MonoBehaviour
{
    private readonly Dictionary<string, BackendAPI.Contract.CollectionInfo> collections = new Dictionary<string, BackendAPI.Contract.CollectionInfo>();
    private readonly Dictionary<string, Dictionary<string, BackendAPI.Contract.AssetInfo>> assets = new Dictionary<string, Dictionary<string, BackendAPI.Contract.AssetInfo>>();
}
