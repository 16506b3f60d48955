// Stand-in for uFrame's IOC: the [Inject] mark on fields the container fills.
using System;

namespace uFrame.IOC
{
    [AttributeUsage(AttributeTargets.Field)]
    public class InjectAttribute : Attribute
    {
    }
}
