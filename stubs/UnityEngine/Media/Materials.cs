// Stand-in for UnityEngine.Material, Shader and MaterialPropertyBlock: property stores keyed by Shader.PropertyToID, nothing is drawn.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Find never returns null in this stub. The engine's Shader.Find returns null for a name that
    /// no loaded shader has.
    /// </summary>
    public sealed class Shader : Object
    {
        private static readonly ConcurrentDictionary<string, int> Ids = new ConcurrentDictionary<string, int>();
        private static readonly ConcurrentDictionary<string, Shader> Shaders = new ConcurrentDictionary<string, Shader>();
        private static int _nextId;

        /// <summary>Every name finds a shader (one per name); there are no shader files to miss.</summary>
        public static Shader Find(string name) => Shaders.GetOrAdd(name ?? "", n => new Shader { name = n });

        /// <summary>A stable id per name for the whole process.</summary>
        public static int PropertyToID(string name) => Ids.GetOrAdd(name, _ => Interlocked.Increment(ref _nextId));
    }

    /// <summary>The property store is replaced on each write, so copies never share changes.</summary>
    public class Material : Object
    {
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int MainTexId = Shader.PropertyToID("_MainTex");
        private Dictionary<int, object> _props = new Dictionary<int, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            enableInstancing = source.enableInstancing;
            renderQueue = source.renderQueue;
            _props = new Dictionary<int, object>(source._props);
        }

        public Shader shader { get; set; }
        public bool enableInstancing { get; set; }
        public int renderQueue { get; set; } = 2000;

        /// <summary>"_Color"; white until set (the default of the engine's built-in shaders).</summary>
        public Color color { get => GetColor(ColorId); set => SetColor(ColorId, value); }
        public Texture mainTexture { get => GetTexture(MainTexId); set => SetTexture(MainTexId, value); }

        public bool HasProperty(string name) => HasProperty(Shader.PropertyToID(name));
        /// <summary>
        /// In this stub this is true only after a value has been set for the id. Unity's
        /// HasProperty instead reports whether the material's shader declares the property, whether
        /// or not it has been set.
        /// </summary>
        public bool HasProperty(int nameID) => _props.ContainsKey(nameID);
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public void SetTexture(int nameID, Texture value) => Set(nameID, value);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
        public Texture GetTexture(int nameID) => Get(nameID, (Texture)null);
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public void SetColor(int nameID, Color value) => Set(nameID, value);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => Get(nameID, Color.white);
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value) => Set(nameID, value);
        public void SetInt(string name, int value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetInt(int nameID, int value) => SetFloat(nameID, value);
        public void SetVector(string name, Vector4 value) => SetVector(Shader.PropertyToID(name), value);
        public void SetVector(int nameID, Vector4 value) => Set(nameID, value);

        private void Set(int id, object value) => _props = new Dictionary<int, object>(_props) { [id] = value };
        private T Get<T>(int id, T fallback) => _props.TryGetValue(id, out var v) && v is T t ? t : fallback;
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> _props = new Dictionary<int, object>();

        public void Clear() => _props.Clear();

        public void SetColor(string name, Color value) => _props[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => _props[nameID] = value;
        public void SetFloat(string name, float value) => _props[Shader.PropertyToID(name)] = value;
        public void SetFloat(int nameID, float value) => _props[nameID] = value;
        public void SetInt(string name, int value) => _props[Shader.PropertyToID(name)] = (float)value;
        public void SetInt(int nameID, int value) => _props[nameID] = (float)value;
        public void SetVector(string name, Vector4 value) => _props[Shader.PropertyToID(name)] = value;
        public void SetTexture(string name, Texture value) => _props[Shader.PropertyToID(name)] = value;
        public void SetTexture(int nameID, Texture value) => _props[nameID] = value;
        public void SetFloatArray(string name, List<float> values) => _props[Shader.PropertyToID(name)] = values.ToArray();
        public void SetFloatArray(string name, float[] values) => _props[Shader.PropertyToID(name)] = (float[])values.Clone();
        public void SetVectorArray(string name, List<Vector4> values) => _props[Shader.PropertyToID(name)] = values.ToArray();
        public void SetVectorArray(string name, Vector4[] values) => _props[Shader.PropertyToID(name)] = (Vector4[])values.Clone();
        public Color GetColor(string name) => _props.TryGetValue(Shader.PropertyToID(name), out var v) && v is Color c ? c : default;

        /// <summary>
        /// This stub stores the probes as one array under a single id. Unity instead spreads them
        /// into its seven unity_SH coefficient vector arrays.
        /// </summary>
        public void CopySHCoefficientArraysFrom(SphericalHarmonicsL2[] lightProbes) => _props[Shader.PropertyToID("unity_SHCoefficients")] = lightProbes.Clone();
        public void CopySHCoefficientArraysFrom(List<SphericalHarmonicsL2> lightProbes) => _props[Shader.PropertyToID("unity_SHCoefficients")] = lightProbes.ToArray();
        public void CopyProbeOcclusionArrayFrom(Vector4[] occlusionProbes) => _props[Shader.PropertyToID("unity_ProbesOcclusion")] = occlusionProbes.Clone();
        public void CopyProbeOcclusionArrayFrom(List<Vector4> occlusionProbes) => _props[Shader.PropertyToID("unity_ProbesOcclusion")] = occlusionProbes.ToArray();
    }
}
