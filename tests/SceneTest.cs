using System.Reflection;
using UnityDI;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty engine and a fresh container, and builds its objects as the scene loader does:
// the serialized fields are set by name before the object wakes.
public abstract class SceneTest
{
    protected SceneTest()
    {
        Engine.Reset();
        ContainerHolder.Container = new Container();
    }

    protected static T Make<T>(string name, params object[] fields) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var component = go.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2) Set(component, (string)fields[i], fields[i + 1]);
        go.SetActive(true);
        return component;
    }

    protected static void Set(object target, string field, object value)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f == null) continue;
            f.SetValue(target, value);
            return;
        }
        throw new System.MissingFieldException(target.GetType().Name, field);
    }
}
