// Stand-in for the Java types of Mono.Android (a device): the base class and the attribute that
// the app's script bridge (JSInterface) names.
using System;

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExportAttribute : Attribute
    {
    }
}
