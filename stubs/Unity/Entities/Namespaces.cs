// Stand-in for the Unity engine (ECS: the Burst attribute and namespaces the game only imports): only the members the game calls; not the engine.
using System;

namespace Unity.Burst
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class BurstCompileAttribute : Attribute
    {
    }
}

namespace Unity.Burst.Intrinsics { internal static class NamespaceMarker { } }
namespace Unity.Burst.CompilerServices { internal static class NamespaceMarker { } }
namespace Unity.Collections.LowLevel.Unsafe { internal static class NamespaceMarker { } }
namespace Unity.Entities.LowLevel.Unsafe { internal static class NamespaceMarker { } }
namespace Unity.Entities.UniversalDelegates { internal static class NamespaceMarker { } }
namespace Unity.Entities.Serialization { internal static class NamespaceMarker { } }
