// Stand-in for the Malee "Reorderable List" package's [Reorderable] attribute (outside code, not
// rebuilt): an inspector hint with no effect at run time.
using System;

namespace Malee
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ReorderableAttribute : Attribute
    {
    }
}
