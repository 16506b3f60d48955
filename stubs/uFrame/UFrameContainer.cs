// Stand-in for uFrame's IOC container: registered instances by type, resolving and [Inject].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace uFrame.IOC
{
    public class UFrameContainer
    {
        readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public void RegisterInstance(Type type, object instance)
        {
            instances[type] = instance;
        }

        // An instance registered for exactly this type, else the first one assignable to it; null if none.
        public object Resolve(Type type)
        {
            return instances.TryGetValue(type, out var found) ? found : instances.Values.FirstOrDefault(type.IsInstanceOfType);
        }

        // Instances are registered without a name (the kernel's services), and the callers ask for none.
        public T Resolve<T>(string name = null, bool requireInstance = false)
        {
            return (T)Resolve(typeof(T));
        }

        public void Inject(object target)
        {
            for (var t = target.GetType(); t != null; t = t.BaseType)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(InjectAttribute))) field.SetValue(target, Resolve(field.FieldType));
                }
            }
        }
    }
}
