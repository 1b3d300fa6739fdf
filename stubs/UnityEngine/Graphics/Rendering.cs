// Stand-in for UnityEngine's renderers, materials, shaders, textures, sprites, lights and LOD groups:
// nothing is drawn, but every value set on them is kept and read back.
using System.Collections.Generic;

namespace UnityEngine
{
    [System.Serializable]
    internal sealed class PropertyStore
    {
        public readonly Dictionary<int, float> Floats = new Dictionary<int, float>();
        public readonly Dictionary<int, Color> Colors = new Dictionary<int, Color>();
        public readonly Dictionary<int, Texture> Textures = new Dictionary<int, Texture>();

        public void CopyFrom(PropertyStore other)
        {
            Clear();
            foreach (var pair in other.Floats) Floats[pair.Key] = pair.Value;
            foreach (var pair in other.Colors) Colors[pair.Key] = pair.Value;
            foreach (var pair in other.Textures) Textures[pair.Key] = pair.Value;
        }

        public void Clear()
        {
            Floats.Clear();
            Colors.Clear();
            Textures.Clear();
        }

        public float GetFloat(int id) => Floats.TryGetValue(id, out var value) ? value : 0f;
        public Color GetColor(int id) => Colors.TryGetValue(id, out var value) ? value : default(Color);
        public Texture GetTexture(int id) => Textures.TryGetValue(id, out var value) ? value : null;
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, int> _globalInts = new Dictionary<int, int>();

        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out int id))
            {
                id = _ids.Count + 1;
                _ids[name] = id;
            }
            return id;
        }

        public static void SetGlobalInt(string name, int value) => _globalInts[PropertyToID(name)] = value;
    }

    public class Material : Object
    {
        private static readonly int _colorId = Shader.PropertyToID("_Color");
        private readonly PropertyStore _properties = new PropertyStore();

        public Shader shader { get; set; }

        public Material()
        {
            color = Color.white;
        }

        public Material(Shader shader) : this()
        {
            this.shader = shader;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name + " (Instance)";
            _properties.CopyFrom(source._properties);
        }

        public Color color
        {
            get => GetColor(_colorId);
            set => SetColor(_colorId, value);
        }

        public void SetFloat(int nameID, float value) => _properties.Floats[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(int nameID) => _properties.GetFloat(nameID);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public void SetColor(int nameID, Color value) => _properties.Colors[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public Color GetColor(int nameID) => _properties.GetColor(nameID);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetTexture(int nameID, Texture value) => _properties.Textures[nameID] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
        public Texture GetTexture(int nameID) => _properties.GetTexture(nameID);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
    }

    [System.Serializable]
    public class MaterialPropertyBlock
    {
        internal readonly PropertyStore Properties = new PropertyStore();

        public void Clear() => Properties.Clear();
        public void SetFloat(int nameID, float value) => Properties.Floats[nameID] = value;
        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public float GetFloat(int nameID) => Properties.GetFloat(nameID);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public void SetColor(int nameID, Color value) => Properties.Colors[nameID] = value;
        public void SetColor(string name, Color value) => SetColor(Shader.PropertyToID(name), value);
        public Color GetColor(int nameID) => Properties.GetColor(nameID);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetTexture(int nameID, Texture value) => Properties.Textures[nameID] = value;
        public void SetTexture(string name, Texture value) => SetTexture(Shader.PropertyToID(name), value);
    }

    public class Renderer : Component
    {
        private Material[] _sharedMaterials;
        private readonly List<Material> _instances = new List<Material>();
        private int _instancesOwner;
        private readonly MaterialPropertyBlock _propertyBlock = new MaterialPropertyBlock();

        public bool enabled { get; set; } = true;
        public UnityEngine.Rendering.ShadowCastingMode shadowCastingMode { get; set; } = UnityEngine.Rendering.ShadowCastingMode.On;

        /// <summary>
        /// Unity gives the world-space bounds of the rendered mesh. This stub always centres a box
        /// on the transform's position and sizes it by localScale, ignoring the mesh and any parent
        /// scale.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, transform.localScale);

        public bool isVisible
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy)
                {
                    return false;
                }
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    // Only the transform's position is tested, with a radius of 0. Unity decides
                    // visibility from the renderer's bounds, so a large object whose centre is off
                    // screen counts as visible there but not here.
                    if (camera.isActiveAndEnabled && camera.IsInView(transform.position, 0f))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// A renderer that was never given materials gets one new default Material on first access.
        /// In Unity, such a renderer has an empty array and sharedMaterial returns null.
        /// </summary>
        private Material[] Slots => _sharedMaterials ??= new[] { new Material() };

        private Material Instance(int index)
        {
            if (_instancesOwner != GetInstanceID())
            {
                _instances.Clear();
                _instancesOwner = GetInstanceID();
            }
            Material current = Slots[index];
            if (current == null || !_instances.Contains(current))
            {
                current = current == null ? new Material() : new Material(current);
                _instances.Add(current);
                _sharedMaterials[index] = current;
            }
            return current;
        }

        public Material sharedMaterial
        {
            get => Slots.Length > 0 ? Slots[0] : null;
            set
            {
                if (Slots.Length == 0)
                {
                    _sharedMaterials = new Material[1];
                }
                _sharedMaterials[0] = value;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])Slots.Clone();
            set => _sharedMaterials = (Material[])value.Clone();
        }

        public Material material
        {
            get => Slots.Length > 0 ? Instance(0) : null;
            set => sharedMaterial = value;
        }

        public Material[] materials
        {
            get
            {
                var result = new Material[Slots.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = Instance(i);
                }
                return result;
            }
            set => sharedMaterials = value;
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.Properties.CopyFrom(_propertyBlock.Properties);
        public void SetPropertyBlock(MaterialPropertyBlock properties) => _propertyBlock.Properties.CopyFrom(properties.Properties);
    }

    public class MeshRenderer : Renderer
    {
    }

    public class ParticleSystemRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        private readonly Dictionary<int, float> _blendShapeWeights = new Dictionary<int, float>();

        public void SetBlendShapeWeight(int index, float value) => _blendShapeWeights[index] = value;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get => _positions.Length;
            set => System.Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];
    }

    public class TrailRenderer : Renderer
    {
        public void Clear()
        {
        }
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public enum LightShadows
    {
        None,
        Hard,
        Soft
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public LightShadows shadows { get; set; } = LightShadows.None;
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5
    }

    public class Texture : Object
    {
        protected int _width;
        protected int _height;

        public virtual int width { get => _width; set => _width = value; }
        public virtual int height { get => _height; set => _height = value; }
    }

    public class Texture2D : Texture
    {
        private Color32[] _pixels;

        public Texture2D() : this(1, 1)
        {
        }

        public Texture2D(int width, int height)
        {
            _width = width;
            _height = height;
            _pixels = new Color32[width * height];
        }

        /// <summary>
        /// The format, mip chain and linear flags are ignored, and pixels are always kept as
        /// Color32.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height)
        {
        }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped to the edge here. Unity clamps or
            // repeats them according to the texture's wrap mode, and that mode defaults to repeat.
            return _pixels[Mathf.Clamp(y, 0, _height - 1) * _width + Mathf.Clamp(x, 0, _width - 1)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < _width && y < _height)
            {
                _pixels[y * _width + x] = color;
            }
        }

        public Color32[] GetPixels32() => (Color32[])_pixels.Clone();

        public void SetPixels32(Color32[] colors) => System.Array.Copy(colors, _pixels, Mathf.Min(colors.Length, _pixels.Length));

        public void LoadRawTextureData(byte[] data)
        {
            // Every format is read as four bytes per pixel in order, and a short array just leaves
            // the remaining pixels unchanged. Unity reads the data by the texture's format and
            // throws when too little is given.
            for (int i = 0; i < _pixels.Length && i * 4 + 3 < data.Length; i++)
            {
                _pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]);
            }
        }

        /// <summary>
        /// Unity uploads the pixels to the GPU here. In this stub, changes made by SetPixel or
        /// SetPixels32 already read back without calling it.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; set; }
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            fadeTransitionWidth = 0f;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        private LOD[] _lods = new LOD[0];

        public LOD[] GetLODs() => (LOD[])_lods.Clone();
        public void SetLODs(LOD[] lods) => _lods = (LOD[])lods.Clone();
    }
}
