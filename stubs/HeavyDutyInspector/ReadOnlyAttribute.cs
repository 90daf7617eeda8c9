// Stand-in for HeavyDutyInspector (an editor inspector library, not part of this source): its
// attributes only change how the Unity editor shows a field, so here they are plain markers.
using System;

namespace HeavyDutyInspector
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute { }
}
