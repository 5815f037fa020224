// Stand-in for the Unity engine's assertions (UnityEngine.Assertions), written for this project's build; not the engine.
// ChatService imports the namespace and calls nothing from it.

namespace UnityEngine.Assertions
{
    public static class Assert
    {
    }
}
