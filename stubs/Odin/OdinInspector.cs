// Stand-in for Sirenix Odin Inspector (namespace Sirenix.OdinInspector). src imports the namespace but uses
// none of its attributes; this one inspector-only attribute only makes the namespace exist.
using System;

namespace Sirenix.OdinInspector
{
    [AttributeUsage(AttributeTargets.All)]
    public class ShowInInspectorAttribute : Attribute
    {
    }
}
