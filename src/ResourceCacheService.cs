/// <summary>
/// Exposes the external ResourceCache2 class under a service name, adding no members.
/// </summary>
public class ResourceCacheService : com.jalbero.jm.unity.resource.ResourceCache2 { }
