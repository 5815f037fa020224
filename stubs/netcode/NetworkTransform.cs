// Stand-in for Netcode for GameObjects' NetworkTransform (Unity.Netcode.Components), written for this project's build; not the package.

namespace Unity.Netcode.Components
{
    // Client and server share one transform in this process, so there is nothing to synchronize.
    public class NetworkTransform : NetworkBehaviour
    {
        protected virtual bool OnIsServerAuthoritative() => true;
    }
}
