// Stand-in for part of the game engine (UnityEngine): materials, property blocks, shaders and shader globals.
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class PropertySheet
    {
        internal Dictionary<int, object> values = new Dictionary<int, object>();
        internal HashSet<string> keywords = new HashSet<string>();

        internal PropertySheet Clone() => new PropertySheet
        {
            values = new Dictionary<int, object>(values),
            keywords = new HashSet<string>(keywords)
        };

        internal void Set(int id, object v) => values[id] = v;

        internal T Get<T>(int id) => values.TryGetValue(id, out var v) && v is T t ? t : default;

        internal float Float(int id) => values.TryGetValue(id, out var v) && v is float f ? f : 0f;

        internal Color Color(int id)
        {
            values.TryGetValue(id, out var v);
            return v is Color c ? c : v is Vector4 w ? (Color)w : default;
        }

        internal Vector4 Vector(int id)
        {
            values.TryGetValue(id, out var v);
            return v is Vector4 w ? w : v is Color c ? (Vector4)c : default;
        }
    }

    public class Material : Object
    {
        PropertySheet sheet;
        Material owner;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            CopyPropertiesFromMaterial(source);
            name = source.name;
        }

        PropertySheet R => sheet ?? (sheet = new PropertySheet());

        PropertySheet W
        {
            get
            {
                if (!ReferenceEquals(owner, this))
                {
                    sheet = sheet?.Clone() ?? new PropertySheet();
                    owner = this;
                }
                return sheet;
            }
        }

        static int Id(string name) => Shader.PropertyToID(name);

        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public string[] shaderKeywords { get => new List<string>(R.keywords).ToArray(); set => W.keywords = new HashSet<string>(value ?? new string[0]); }

        /// <summary>
        /// True only for properties set on this material or copied into it; Unity answers from the
        /// shader's declared properties, so a declared property that was never set gives false
        /// here.
        /// </summary>
        public bool HasProperty(string name) => R.values.ContainsKey(Id(name));
        public bool HasProperty(int id) => R.values.ContainsKey(id);
        public void SetFloat(string name, float value) => W.Set(Id(name), value);
        public void SetFloat(int id, float value) => W.Set(id, value);
        public float GetFloat(string name) => R.Float(Id(name));
        public float GetFloat(int id) => R.Float(id);
        public void SetInt(string name, int value) => W.Set(Id(name), (float)value);
        public void SetInt(int id, int value) => W.Set(id, (float)value);
        public int GetInt(string name) => (int)R.Float(Id(name));
        public int GetInt(int id) => (int)R.Float(id);
        public void SetColor(string name, Color value) => W.Set(Id(name), value);
        public void SetColor(int id, Color value) => W.Set(id, value);
        public Color GetColor(string name) => R.Color(Id(name));
        public Color GetColor(int id) => R.Color(id);
        public void SetVector(string name, Vector4 value) => W.Set(Id(name), value);
        public void SetVector(int id, Vector4 value) => W.Set(id, value);
        public Vector4 GetVector(string name) => R.Vector(Id(name));
        public Vector4 GetVector(int id) => R.Vector(id);
        public void SetTexture(string name, Texture value) => W.Set(Id(name), value);
        public void SetTexture(int id, Texture value) => W.Set(id, value);
        public Texture GetTexture(string name) => R.Get<Texture>(Id(name));
        public Texture GetTexture(int id) => R.Get<Texture>(id);
        public void SetMatrix(string name, Matrix4x4 value) => W.Set(Id(name), value);
        public void SetMatrix(int id, Matrix4x4 value) => W.Set(id, value);
        public Matrix4x4 GetMatrix(string name) => R.Get<Matrix4x4>(Id(name));
        public void SetBuffer(string name, ComputeBuffer value) => W.Set(Id(name), value);
        public void SetBuffer(int id, ComputeBuffer value) => W.Set(id, value);
        /// <summary>
        /// Stores only the offset, under the name plus "_Offset"; Unity keeps offset and scale
        /// together in the texture's "_ST" vector.
        /// </summary>
        public void SetTextureOffset(string name, Vector2 value) => W.Set(Id(name + "_Offset"), (Vector4)value);
        public void EnableKeyword(string keyword) => W.keywords.Add(keyword);
        public void DisableKeyword(string keyword) => W.keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => R.keywords.Contains(keyword);

        public void CopyPropertiesFromMaterial(Material mat)
        {
            sheet = mat.R.Clone();
            owner = this;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        PropertySheet sheet = new PropertySheet();

        static int Id(string name) => Shader.PropertyToID(name);

        public void Clear() => sheet = new PropertySheet();
        internal void CopyFrom(MaterialPropertyBlock o) => sheet = o.sheet.Clone();
        public void SetFloat(string name, float value) => sheet.Set(Id(name), value);
        public void SetFloat(int id, float value) => sheet.Set(id, value);
        public float GetFloat(string name) => sheet.Float(Id(name));
        public void SetInt(string name, int value) => sheet.Set(Id(name), (float)value);
        public int GetInt(string name) => (int)sheet.Float(Id(name));
        public void SetColor(string name, Color value) => sheet.Set(Id(name), value);
        public Color GetColor(string name) => sheet.Color(Id(name));
        public void SetVector(string name, Vector4 value) => sheet.Set(Id(name), value);
        public Vector4 GetVector(string name) => sheet.Vector(Id(name));
        public void SetTexture(string name, Texture value) => sheet.Set(Id(name), value);
        public Texture GetTexture(string name) => sheet.Get<Texture>(Id(name));
        public void SetMatrix(string name, Matrix4x4 value) => sheet.Set(Id(name), value);
        public void SetBuffer(string name, ComputeBuffer value) => sheet.Set(Id(name), value);
        public void SetBuffer(int id, ComputeBuffer value) => sheet.Set(id, value);
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly PropertySheet globals = new PropertySheet();

        /// <summary>
        /// Never returns null: an unknown name gets a new, empty shader, which is then cached by
        /// name; Unity returns null when no shader has that name.
        /// </summary>
        public static Shader Find(string name)
        {
            if (!found.TryGetValue(name, out var s) || s == null)
            {
                found[name] = s = new Shader { name = name };
            }
            return s;
        }

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out var id))
                {
                    ids[name] = id = ids.Count + 1;
                }
                return id;
            }
        }

        public static void SetGlobalFloat(string name, float value) => globals.Set(PropertyToID(name), value);
        public static void SetGlobalFloat(int id, float value) => globals.Set(id, value);
        public static float GetGlobalFloat(string name) => globals.Float(PropertyToID(name));
        public static void SetGlobalInt(string name, int value) => globals.Set(PropertyToID(name), (float)value);
        public static int GetGlobalInt(string name) => (int)globals.Float(PropertyToID(name));
        public static void SetGlobalVector(string name, Vector4 value) => globals.Set(PropertyToID(name), value);
        public static void SetGlobalVector(int id, Vector4 value) => globals.Set(id, value);
        public static Vector4 GetGlobalVector(string name) => globals.Vector(PropertyToID(name));
        public static void SetGlobalColor(string name, Color value) => globals.Set(PropertyToID(name), value);
        public static Color GetGlobalColor(string name) => globals.Color(PropertyToID(name));
        public static void SetGlobalTexture(string name, Texture value) => globals.Set(PropertyToID(name), value);
        public static void SetGlobalTexture(int id, Texture value) => globals.Set(id, value);
        public static Texture GetGlobalTexture(string name) => globals.Get<Texture>(PropertyToID(name));
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => globals.Set(PropertyToID(name), value);
        public static void SetGlobalBuffer(string name, ComputeBuffer value) => globals.Set(PropertyToID(name), value);
    }
}
