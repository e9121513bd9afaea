// Stand-in for Unity written for this project: rendering types that draw nothing and only hold their values.
using System;
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0];
        Vector3[] _normals = new Vector3[0];
        Color[] _colors = new Color[0];
        int[] _triangles = new int[0];

        // Like Unity, the arrays are copied in and out.
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = Copy(value); }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = Copy(value); }
        public Color[] colors { get => (Color[])_colors.Clone(); set => _colors = Copy(value); }
        /// <summary>
        /// Indices are stored without a check. Unity rejects and logs triangles that point past the
        /// vertex count.
        /// </summary>
        public int[] triangles { get => (int[])_triangles.Clone(); set => _triangles = Copy(value); }
        public int vertexCount => _vertices.Length;

        /// <summary>
        /// The submesh argument is ignored and the count of all indices is returned.
        /// </summary>
        public uint GetIndexCount(int submesh) => (uint)_triangles.Length;

        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _colors = new Color[0];
            _triangles = new int[0];
        }

        // Merges the meshes into this one, each moved by its transform.
        public void CombineMeshes(CombineInstance[] combine)
        {
            var vertices = new List<Vector3>();
            var normals = new List<Vector3>();
            var colors = new List<Color>();
            var triangles = new List<int>();
            bool anyNormals = false, anyColors = false;
            // subMeshIndex is ignored, so every triangle of each mesh is merged. Unity takes only
            // the named submesh.
            foreach (var part in combine) {
                if (part.mesh == null) continue;
                var m = part.mesh;
                int offset = vertices.Count;
                for (int i = 0; i < m._vertices.Length; i++) {
                    vertices.Add(part.transform.MultiplyPoint3x4(m._vertices[i]));
                    normals.Add(i < m._normals.Length ? part.transform.MultiplyVector(m._normals[i]).normalized : Vector3.zero);
                    colors.Add(i < m._colors.Length ? m._colors[i] : Color.white);
                }
                anyNormals |= m._normals.Length > 0;
                anyColors |= m._colors.Length > 0;
                foreach (var index in m._triangles) triangles.Add(index + offset);
            }
            _vertices = vertices.ToArray();
            _normals = anyNormals ? normals.ToArray() : new Vector3[0];
            _colors = anyColors ? colors.ToArray() : new Color[0];
            _triangles = triangles.ToArray();
        }

        static T[] Copy<T>(T[] array) => array == null ? new T[0] : (T[])array.Clone();
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> _Ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            lock (_Ids) {
                if (!_Ids.TryGetValue(name, out var id)) {
                    // Ids count up from 1 in the order names are first asked for. Unity's ids are
                    // other numbers, so equal names match but the values differ.
                    id = _Ids.Count + 1;
                    _Ids[name] = id;
                }
                return id;
            }
        }
    }

    public class Material : Object
    {
        readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        readonly Dictionary<int, float> _floats = new Dictionary<int, float>();

        public Material() { }
        public Material(Material source)
        {
            name = source.name;
            foreach (var pair in source._colors) _colors[pair.Key] = pair.Value;
            foreach (var pair in source._floats) _floats[pair.Key] = pair.Value;
        }

        public void SetColor(int nameID, Color value) => _colors[nameID] = value;
        public void SetFloat(int nameID, float value) => _floats[nameID] = value;
    }

    public class Sprite : Object { }

    public class MaterialPropertyBlock
    {
        readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        readonly Dictionary<int, Vector4[]> _vectorArrays = new Dictionary<int, Vector4[]>();

        public void SetColor(int nameID, Color value) => _colors[nameID] = value;
        public void SetVectorArray(int nameID, Vector4[] values) => _vectorArrays[nameID] = (Vector4[])values.Clone();
    }

    public struct RenderParams
    {
        public Material material;
        public MaterialPropertyBlock matProps;
        public int layer;
        public ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;

        public RenderParams(Material mat)
        {
            material = mat;
            matProps = null;
            layer = 0;
            shadowCastingMode = ShadowCastingMode.Off;
            receiveShadows = false;
        }
    }

    public static class Graphics
    {
        /// <summary>
        /// Both draw calls do nothing, unlike Unity, which queues the mesh for rendering.
        /// </summary>
        public static void RenderMesh(in RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4 objectToWorld, Matrix4x4? prevObjectToWorld = null) { }
        public static void RenderMeshInstanced(in RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4[] instanceData, int instanceCount = -1, int startInstance = 0) { }
    }

    public class Renderer : Component
    {
        Material _sharedMaterial;

        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => _sharedMaterial; set => _sharedMaterial = value; }
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        Mesh _sharedMesh;

        public Mesh sharedMesh { get => _sharedMesh; set => _sharedMesh = value; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, Math.Max(0, value));
        }

        public void SetPositions(Vector3[] positions)
        {
            Array.Copy(positions, _positions, Math.Min(positions.Length, _positions.Length));
        }
    }

    public class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public bool useColorTemperature { get; set; }
        public float colorTemperature { get; set; } = 6570f;
    }

    public class Camera : Behaviour
    {
        static readonly List<Camera> _Enabled = new List<Camera>();

        // The first enabled camera tagged "MainCamera", else the first enabled camera.
        public static Camera main
        {
            get
            {
                foreach (var camera in _Enabled) {
                    if (camera.gameObject.tag == "MainCamera") return camera;
                }
                // This falls back to the first enabled camera. Unity returns null when no enabled
                // camera is tagged MainCamera.
                return _Enabled.Count > 0 ? _Enabled[0] : null;
            }
        }

        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public float orthographicSize { get; set; } = 5f;

        void OnEnable()
        {
            if (!_Enabled.Contains(this)) _Enabled.Add(this);
        }

        void OnDisable() => _Enabled.Remove(this);
    }

    public class Canvas : Behaviour { }

    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;

        // The state most recently asked for with Play.
        public string LastPlayedState { get; private set; }

        /// <summary>
        /// Only the name is recorded. No state machine runs, so nothing animates and an unknown
        /// state name raises no warning as in Unity.
        /// </summary>
        public void Play(string stateName) => LastPlayedState = stateName;
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }

        public void Play() => Play(true);
        public void Play(bool withChildren)
        {
            foreach (var system in Systems(withChildren)) {
                system.isPlaying = true;
                system.isPaused = false;
            }
        }

        public void Stop() => Stop(true, ParticleSystemStopBehavior.StopEmitting);
        /// <summary>
        /// stopBehavior is ignored, and both choices just clear the flags. In Unity, StopEmitting
        /// lets live particles finish while StopEmittingAndClear removes them.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var system in Systems(withChildren)) {
                system.isPlaying = false;
                system.isPaused = false;
            }
        }

        public void Pause() => Pause(true);
        public void Pause(bool withChildren)
        {
            foreach (var system in Systems(withChildren)) {
                if (!system.isPlaying) continue;
                system.isPlaying = false;
                system.isPaused = true;
            }
        }

        ParticleSystem[] Systems(bool withChildren) =>
            withChildren && gameObject != null ? gameObject.GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
    }

    public class VolumeComponent : Object
    {
        public bool active = true;
    }

    public class VolumeProfile : Object
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components) {
                if (c is T match) {
                    component = match;
                    return true;
                }
            }
            component = null;
            return false;
        }
    }

    public class Volume : Behaviour
    {
        VolumeProfile _profile;

        public VolumeProfile profile
        {
            get => _profile ?? (_profile = new VolumeProfile());
            set => _profile = value;
        }
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class Bloom : VolumeComponent { }
}

namespace UnityEngine.Rendering.Universal.Internal
{
    // src imports this namespace but uses none of its types.
    internal static class NamespaceMarker { }
}
