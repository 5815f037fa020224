/// <summary>
/// Exposes the external ResourceLoader class under a service name, adding no members.
/// </summary>
public class ResourceLoaderService : com.jalbero.jm.unity.resource.ResourceLoader { }
