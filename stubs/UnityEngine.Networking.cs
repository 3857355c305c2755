// Stand-in for UnityEngine.Networking and UnityEngine.Events: a single local server, and an
// event type that is only held and handed on.
namespace UnityEngine.Networking
{
    public static class NetworkServer
    {
        public static bool active = true;
    }

    public class NetworkIdentity : Component { }
}

namespace UnityEngine.Events
{
    public class UnityEvent { }
}
