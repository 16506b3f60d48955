// Stand-in for uFrame's IOC container: registered instances by type (and optional name), resolving and [Inject].
using System;
using System.Collections.Generic;
using System.Reflection;

namespace uFrame.IOC
{
    public class UFrameContainer
    {
        readonly Dictionary<(Type, string), object> instances = new Dictionary<(Type, string), object>();

        public void RegisterInstance(Type type, object instance, string name = null)
        {
            instances[(type, name)] = instance;
        }

        public void RegisterInstance<T>(T instance, string name = null)
        {
            RegisterInstance(typeof(T), instance, name);
        }

        // An instance registered for exactly this type, else the first one assignable to it; null if none.
        public object Resolve(Type type, string name = null, bool requireInstance = false)
        {
            if (instances.TryGetValue((type, name), out var found)) return found;
            foreach (var entry in instances)
            {
                if (entry.Key.Item2 == name && type.IsInstanceOfType(entry.Value)) return entry.Value;
            }
            return null;
        }

        public T Resolve<T>(string name = null, bool requireInstance = false)
        {
            return (T)Resolve(typeof(T), name, requireInstance);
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
