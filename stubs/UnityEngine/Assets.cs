// Stand-in for UnityEngine's assets and renderers: Resources, TextAsset, AudioClip, AudioSource, Sprite,
// SpriteAtlas, Camera, Collider2D/CapsuleCollider2D, Material, Gradient, LineRenderer and their enums.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        /// <summary>
        /// Empty here: nothing is released and the cache keeps every loaded asset. Unity unloads
        /// unreferenced assets and returns an AsyncOperation.
        /// </summary>
        public static void UnloadUnusedAssets() { }

        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out Object found))
            {
                return found;
            }
            string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            string file = Directory.Exists(dir) ? Array.Find(Directory.GetFiles(dir), f => Path.GetFileNameWithoutExtension(f) == Path.GetFileName(path)) : null;
            if (file == null)
            {
                return null;
            }
            Object asset;
            switch (Path.GetExtension(file))
            {
                case ".json":
                    asset = new TextAsset { text = File.ReadAllText(file) };
                    break;
                case ".prefab":
                    asset = NodeLoader.Build(File.ReadAllText(file), true);
                    break;
                case ".wav":
                    byte[] b = File.ReadAllBytes(file);
                    asset = new AudioClip { length = (b.Length - 44) / (float)BitConverter.ToInt32(b, 28) };
                    break;
                case ".spriteatlas":
                    asset = new U2D.SpriteAtlas { names = new HashSet<string>(File.ReadAllLines(file)) };
                    break;
                default:
                    return null;
            }
            asset.name = Path.GetFileName(path);
            cache[path] = asset;
            return asset;
        }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// Play only sets a flag and no sound is made. isPlaying also stays true past the clip's
        /// length, while Unity clears it when a non-looping clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Sprite : Object { }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Takes the first Camera under the root, with none of the MainCamera tag or enabled checks
        /// that Unity's Camera.main makes.
        /// </summary>
        public static Camera main => World.root ? World.root.GetComponentInChildren<Camera>() : null;
    }

    public class Collider2D : Behaviour { }

    public class CapsuleCollider2D : Collider2D
    {
        public Vector2 size;
        public Vector2 offset;
    }

    public class Material : Object { }
    public class Gradient { }
    public enum LineTextureMode { }
    public enum LineAlignment { }
    public enum MotionVectorGenerationMode { }
    public enum TextAnchor { }
    public enum HorizontalWrapMode { }
    public enum VerticalWrapMode { }
    public enum FontStyle { }

    public class LineRenderer : Behaviour
    {
        Vector3[] points = new Vector3[0];
        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public float widthMultiplier { get; set; } = 1;
        public Color startColor { get; set; }
        public Color endColor { get; set; }
        public Gradient colorGradient { get; set; }
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public bool useWorldSpace { get; set; }
        public bool loop { get; set; }
        public int numCornerVertices { get; set; }
        public int numCapVertices { get; set; }
        public LineTextureMode textureMode { get; set; }
        public LineAlignment alignment { get; set; }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; }
        public Material material { get; set; }
        public Material sharedMaterial { get; set; }
        public Material[] materials { get; set; }
        public Material[] sharedMaterials { get; set; }
        public int lightmapIndex { get; set; }
        public int realtimeLightmapIndex { get; set; }
        public Vector4 lightmapScaleOffset { get; set; }
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; }
        public Vector4 realtimeLightmapScaleOffset { get; set; }
        public Rendering.LightProbeUsage lightProbeUsage { get; set; }
        public GameObject lightProbeProxyVolumeOverride { get; set; }
        public Transform probeAnchor { get; set; }
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; }
        public string sortingLayerName { get; set; }
        public int sortingLayerID { get; set; }
        public int sortingOrder { get; set; }
        public int GetPositions(Vector3[] positions)
        {
            Array.Copy(points, positions, Math.Min(points.Length, positions.Length));
            return points.Length;
        }
        public void SetPositions(Vector3[] positions) => points = (Vector3[])positions.Clone();
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { }
    public enum LightProbeUsage { }
    public enum ReflectionProbeUsage { }
}

namespace UnityEngine.U2D
{
    public class SpriteAtlas : Object
    {
        internal HashSet<string> names;
        public Sprite GetSprite(string name) => names.Contains(name) ? new Sprite { name = name } : null;
    }
}

