// Stand-in for UnityEngine.Material: keeps the values set on it, by property id; draws nothing.
using System.Collections.Immutable;

namespace UnityEngine
{
    public class Material : Object
    {
        // Immutable, so a shallow copy (Instantiate) and the original stay independent.
        ImmutableDictionary<int, object> _values = ImmutableDictionary<int, object>.Empty;
        ImmutableHashSet<string> _keywords = ImmutableHashSet<string>.Empty;

        public Material(Shader shader) => this.shader = shader;
        public Material(Material source) : this(source.shader)
        {
            name = source.name;
            _values = source._values;
            _keywords = source._keywords;
        }

        public Shader shader { get; set; }
        /// <summary>
        /// A fixed 2000 is the default here, while Unity reports the shader's queue unless the
        /// material overrides it.
        /// </summary>
        public int renderQueue { get; set; } = 2000;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        T Get<T>(int id, T fallback = default) => _values.TryGetValue(id, out var v) && v is T t ? t : fallback;
        void Set(int id, object value) => _values = _values.SetItem(id, value);
        static int Id(string name) => Shader.PropertyToID(name);
        // Texture offsets and scales are kept beside the texture, under the property's id negated and shifted.
        static int OffsetId(string name) => -2 * Id(name);
        static int ScaleId(string name) => -2 * Id(name) - 1;

        public bool HasProperty(string name) => HasProperty(Id(name));
        /// <summary>
        /// Only properties set on this material count here, so a shader property never set reads
        /// false, whereas Unity answers from the shader's property list.
        /// </summary>
        public bool HasProperty(int nameID) => _values.ContainsKey(nameID);

        public void SetFloat(string name, float value) => Set(Id(name), value);
        public void SetFloat(int nameID, float value) => Set(nameID, value);
        public float GetFloat(string name) => GetFloat(Id(name));
        public float GetFloat(int nameID) => _values.TryGetValue(nameID, out var v) && v is int i ? i : Get<float>(nameID);
        public void SetInt(string name, int value) => Set(Id(name), value);
        public int GetInt(string name) => _values.TryGetValue(Id(name), out var v) && v is float f ? (int)f : Get<int>(Id(name));
        public void SetColor(string name, Color value) => Set(Id(name), value);
        public void SetColor(int nameID, Color value) => Set(nameID, value);
        public Color GetColor(string name) => GetColor(Id(name));
        public Color GetColor(int nameID) => Get<Color>(nameID);
        public void SetVector(string name, Vector4 value) => Set(Id(name), value);
        public Vector4 GetVector(string name) => Get<Vector4>(Id(name));
        public void SetTexture(string name, Texture value) => Set(Id(name), value);
        public Texture GetTexture(string name) => Get<Texture>(Id(name));
        public void SetTextureOffset(string name, Vector2 value) => Set(OffsetId(name), value);
        public Vector2 GetTextureOffset(string name) => Get<Vector2>(OffsetId(name));
        public void SetTextureScale(string name, Vector2 value) => Set(ScaleId(name), value);
        public Vector2 GetTextureScale(string name) => Get(ScaleId(name), Vector2.one);

        public void EnableKeyword(string keyword) => _keywords = _keywords.Add(keyword);
        public void DisableKeyword(string keyword) => _keywords = _keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => _keywords.Contains(keyword);

        /// <summary>Activates a pass of the shader for the immediate drawing calls; false when it has no such pass.</summary>
        public bool SetPass(int pass) => shader != null && pass >= 0 && pass < shader.passCount;
    }
}
