// Stand-in for Unity's Unity.Collections package (Unity cannot run here): the game imports the
// namespace and names none of its types; this one attribute keeps the namespace in being.
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter)]
    public sealed class ReadOnlyAttribute : Attribute { }
}
