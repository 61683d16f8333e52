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

    // Built as the scene loader builds the boot scene.
    protected static T Make<T>(string name, params object[] fields) where T : Component => BootScene.Add<T>(name, fields);

    protected static void Set(object target, string field, object value) => BootScene.Set(target, field, value);
}
