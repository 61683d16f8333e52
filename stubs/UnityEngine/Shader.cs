// Stand-in for UnityEngine.Shader: property ids, the global shader values and keywords, and a placeholder shader by name.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();
        static readonly Dictionary<int, object> Globals = new Dictionary<int, object>();
        static readonly HashSet<string> Keywords = new HashSet<string>();

        static Shader() => Engine.Resetting += () => { Globals.Clear(); Keywords.Clear(); };

        Shader() { }

        /// <summary>
        /// Always 1 in this stub, whereas Unity reports the number of passes the shader really has.
        /// </summary>
        public int passCount => 1;

        /// <summary>Shaders are assets; every name finds a blank placeholder.</summary>
        public static Shader Find(string name) => new Shader { name = name };

        public static int PropertyToID(string name)
        {
            if (!Ids.TryGetValue(name, out int id)) Ids[name] = id = Ids.Count + 1;
            return id;
        }

        internal static T Get<T>(Dictionary<int, object> values, int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;

        public static void SetGlobalFloat(string name, float value) => Globals[PropertyToID(name)] = value;
        public static void SetGlobalFloat(int nameID, float value) => Globals[nameID] = value;
        public static float GetGlobalFloat(string name) => Get<float>(Globals, PropertyToID(name));
        public static void SetGlobalVector(string name, Vector4 value) => Globals[PropertyToID(name)] = value;
        public static Vector4 GetGlobalVector(string name) => Get<Vector4>(Globals, PropertyToID(name));
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => Globals[PropertyToID(name)] = value;
        public static Matrix4x4 GetGlobalMatrix(string name) => Get<Matrix4x4>(Globals, PropertyToID(name));
        public static void SetGlobalTexture(string name, Texture value) => Globals[PropertyToID(name)] = value;
        public static Texture GetGlobalTexture(string name) => Get<Texture>(Globals, PropertyToID(name));

        public static void EnableKeyword(string keyword) => Keywords.Add(keyword);
        public static void DisableKeyword(string keyword) => Keywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => Keywords.Contains(keyword);
    }
}
