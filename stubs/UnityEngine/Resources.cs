// Stand-in for UnityEngine.Resources and TextAsset: assets the host registered, the data files under src/Resources, or a blank placeholder for missing art.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (Engine.Assets.TryGetValue(path, out var asset))
                return systemTypeInstance.IsInstanceOfType(asset) ? asset : (asset as GameObject)?.GetComponent(systemTypeInstance);
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
            var file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file != null && systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
                return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
            if (typeof(TextAsset).IsAssignableFrom(systemTypeInstance) || typeof(GameObject).IsAssignableFrom(systemTypeInstance) || typeof(Component).IsAssignableFrom(systemTypeInstance) || systemTypeInstance == typeof(Object)
                || systemTypeInstance.IsAbstract || systemTypeInstance.GetConstructor(Type.EmptyTypes) == null)
                return null;
            // Where Unity returns null for a path with no asset, this stub gives back a new blank
            // instance of the requested type, named after the file.
            var blank = (Object)Activator.CreateInstance(systemTypeInstance);
            blank.name = Path.GetFileName(path);
            return blank;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset() : this(new byte[0]) { }
        public TextAsset(string text) : this(System.Text.Encoding.UTF8.GetBytes(text)) { }
        internal TextAsset(byte[] bytes) => this.bytes = bytes;
        public byte[] bytes { get; }
        public string text => System.Text.Encoding.UTF8.GetString(bytes);
    }
}
