// Stand-in for UnityEngine.Serialization (Unity cannot run here): the game imports the namespace
// and names none of its members; this is its one attribute, marking a field's older name.
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute
    {
        public FormerlySerializedAsAttribute(string oldName) { this.oldName = oldName; }
        public string oldName { get; }
    }
}
