// Stand-in for UnityEngine.Material and Shader, written from this project's calls; not Unity's code. No shading: a material keeps the property values set on it.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A shader is known by its name. Shader.Find hands out one Shader per name (there are no shader files
    /// here, so every name is found). Property names map to ids as Unity's PropertyToID does: same name, same id.
    /// </summary>
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!shaders.TryGetValue(name, out var s)) shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out var id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    /// <summary>
    /// Property tables by id: floats (ints are stored as floats, as Unity does) and vectors (colours are
    /// stored as vectors, so GetVector reads a colour and GetColor a vector). A property that was never set
    /// reads as zero. Instantiate and new Material(source) copy the tables.
    /// </summary>
    public class Material : Object
    {
        // kept as lists (not dictionaries) so that Object.Instantiate copies them instead of sharing them
        List<int> floatIds = new List<int>();
        List<float> floatValues = new List<float>();
        List<int> vectorIds = new List<int>();
        List<Vector4> vectorValues = new List<Vector4>();

        public Shader shader { get; set; }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            floatIds.AddRange(source.floatIds);
            floatValues.AddRange(source.floatValues);
            vectorIds.AddRange(source.vectorIds);
            vectorValues.AddRange(source.vectorValues);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        public bool HasProperty(int nameID) => floatIds.Contains(nameID) || vectorIds.Contains(nameID);

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value)
        {
            int i = floatIds.IndexOf(nameID);
            if (i < 0) { floatIds.Add(nameID); floatValues.Add(value); }
            else floatValues[i] = value;
        }
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID)
        {
            int i = floatIds.IndexOf(nameID);
            return i < 0 ? 0f : floatValues[i];
        }

        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value)
        {
            int i = vectorIds.IndexOf(nameID);
            if (i < 0) { vectorIds.Add(nameID); vectorValues.Add(value); }
            else vectorValues[i] = value;
        }
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public Vector4 GetVector(int nameID)
        {
            int i = vectorIds.IndexOf(nameID);
            return i < 0 ? default : vectorValues[i];
        }

        public void SetColor(string name, Color value) => SetVector(name, value);
        public void SetColor(int nameID, Color value) => SetVector(nameID, value);
        public Color GetColor(string name) => GetVector(name);
        public Color GetColor(int nameID) => GetVector(nameID);
    }
}
