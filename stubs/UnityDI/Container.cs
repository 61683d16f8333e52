// Stand-in for the UnityDI container library: instances registered by type (and name), and BuildUp filling the marked fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityDI
{
    /// <summary>
    /// Instances live in one table keyed by type and name. Resolve tries the exact key first, then
    /// any entry with the same name whose type can be assigned to the requested type. BuildUp walks
    /// the object's class chain and sets each marked field that resolves.
    /// </summary>
    public static class ContainerHolder
    {
        /// <summary>The game's one container; the host replaces it with a fresh one for a new run.</summary>
        public static Container Container { get; set; } = new Container();
    }

    public class Container
    {
        readonly Dictionary<(Type, string), object> _instances = new Dictionary<(Type, string), object>();

        public Container RegisterInstance<T>(T instance) => RegisterInstance(null, instance);
        public Container RegisterInstance<T>(string name, T instance)
        {
            _instances[(typeof(T), name)] = instance;
            return this;
        }

        public T Resolve<T>() => (T)Resolve(typeof(T), null, false);
        public T Resolve<T>(string name) => (T)Resolve(typeof(T), name, false);

        object Resolve(Type type, string name, bool optional)
        {
            if (_instances.TryGetValue((type, name), out var instance)) return instance;
            instance = _instances.Where(p => p.Key.Item2 == name && type.IsAssignableFrom(p.Key.Item1)).Select(p => p.Value).FirstOrDefault();
            if (instance != null || optional) return instance;
            throw new ContainerException("Can't resolve type " + type.FullName + (name == null ? "" : " named " + name));
        }

        public T BuildUp<T>(T obj) => (T)BuildUp((object)obj);

        public object BuildUp(object obj)
        {
            for (var t = obj.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!field.IsDefined(typeof(InjectAttribute)) && !field.IsDefined(typeof(DependencyAttribute)) && !field.IsDefined(typeof(InjectModuleAttribute)) && !field.IsDefined(typeof(DIAttribute))) continue;
                    // A field whose type nothing registered keeps what the scene set (the scripts also mark serialized arrays).
                    var value = Resolve(field.FieldType, null, true);
                    if (value != null) field.SetValue(obj, value);
                }
            return obj;
        }
    }

    public class ContainerException : Exception
    {
        public ContainerException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InjectAttribute : Attribute
    {
        public InjectAttribute(bool isOptional = false) { }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class DependencyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class InjectModuleAttribute : Attribute { }

    public enum Strategy { Singleton }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class DIAttribute : Attribute
    {
        public DIAttribute(Strategy strategy) { }
    }
}
