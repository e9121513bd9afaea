/*
 * Draws a band of drifting clouds without scene objects: each layer keeps its own mesh, transform
 * matrix and material copy, and LateUpdate submits them every frame with Graphics.RenderMesh.
 * Configure must run before Update does any work. It sizes the band from the world and theme, then
 * either builds every layer from scratch or keeps the existing layers and recolors them for the
 * current theme. Update moves each layer rightward. Once a layer passes the right edge it is
 * regenerated at the left edge, so the cloud count stays fixed. Color comes from the theme
 * gradient, sampled by how far back the cloud sits within zRange.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class Clouds : MonoBehaviour
{
    [Header("Generation")]
    public float xBuffer; // Distance cloud starts past the edge of the screen
    public Vector2 zRange; // Range along which clouds go back
    
    [Header("Rendering")]
    public Material material; // Shared material with URP
    public Mesh[] meshes; // Meshes that this can randomize between
    
    private World _world; // Game world
    private CloudLayer[] _clouds; // Active cloud layers
    /// <summary>
    /// Shader property ID for "_Color", looked up once in Awake and reused by every SetColor call.
    /// </summary>
    private int _varColor; // Variable for color
    /// <summary>
    /// Clouds live between -_range and +_range on x; a layer that moves past +_range is recycled.
    /// </summary>
    private float _range; // Range before being regenerated
    
    /// <summary>
    /// Preparies the clouds 
    /// </summary>
    /// <param name="world">Reference to the game world</param>
    public void Configure(World world, bool rebuild)
    {
        _world = world;
        _range = world.size + xBuffer;

        // Builds every layer from scratch when none exist yet or when rebuild is false; only a
        // rebuild with existing layers keeps their placement and meshes.
        if (_clouds == null || rebuild == false)
        {
            OnDestroy(); // Releases the materials of the layers replaced here
            _clouds = new CloudLayer[_world.CurrentTheme.cloudCount];

            for (int i = 0; i < _clouds.Length; i++)
            {
                // Each layer gets its own Material copy so the SetColor in GenerateColor tints
                // only that cloud; OnDestroy later destroys these copies.
                _clouds[i].render = new RenderParams(material);
                _clouds[i].render.material = new Material(material);
                _clouds[i].render.receiveShadows = false;
                _clouds[i].render.shadowCastingMode = ShadowCastingMode.Off;
            
                Generate(i, false);
            }

            return;
        }

        // Rebuild path: layers up to the new theme's cloudCount keep mesh, motion and placement
        // but are recolored from the new gradient. With 5 old layers and a count of 3, layers 0 to
        // 2 are kept and the materials of 3 and 4 are destroyed; with a count of 7, all 5 are kept
        // and 5 and 6 are generated fresh.
        CloudLayer[] old = _clouds;

        _clouds = new CloudLayer[_world.CurrentTheme.cloudCount];
        
        for (int i = 0; i < old.Length; i++)
        {
            if (i >= _world.CurrentTheme.cloudCount)
            {
                for (int j = i; j < old.Length; j++)
                {
                    if (old[j].render.material != null)
                    {
                        Destroy(old[j].render.material);
                    }
                }
            
                break;
            }

            // RenderParams is a struct, so the struct itself is copied, but the Material inside is
            // the same object, now held by the new array.
            _clouds[i].render = old[i].render;
            _clouds[i].mesh = old[i].mesh;
            _clouds[i].transform = old[i].transform;
            _clouds[i].position = old[i].position;
            _clouds[i].scale = old[i].scale;
            _clouds[i].speed = old[i].speed;

            GenerateColor(i);
        }

        for (int i = old.Length; i < _clouds.Length; i++)
        {
            _clouds[i].render = new RenderParams(material);
            _clouds[i].render.material = new Material(material);
            _clouds[i].render.receiveShadows = false;
            _clouds[i].render.shadowCastingMode = ShadowCastingMode.Off;
            
            Generate(i, false);
        }
    }
    
    /// <summary>
    /// Updates the clouds
    /// </summary>
    private void Update()
    {
        // Clouds freeze while the world is over or time is stopped; LateUpdate still draws them
        // where they are.
        if (_world == null || _world.State == WorldState.Over)
        {
            return;
        }

        if (_world.TimeStopped)
        {
            return;
        }
        
        for (int i = 0; i < _clouds.Length; i++)
        {
            _clouds[i].position.x += _clouds[i].speed * Time.deltaTime;

            // Generate already builds the recycled layer's matrix, hence the continue.
            if (_clouds[i].position.x > _range)
            {
                Generate(i, true);
                continue;
            }
            
            _clouds[i].transform = Matrix4x4.TRS(_clouds[i].position, Quaternion.identity, _clouds[i].scale);
        }
    }

    /// <summary>
    /// Renders the clouds
    /// </summary>
    private void LateUpdate()
    {
        for (int i = 0; i < _clouds.Length; i++)
        {
            Graphics.RenderMesh(_clouds[i].render, _clouds[i].mesh, 0, _clouds[i].transform);
        }
    }
    
    /// <summary>
    /// Generates cloud settings
    /// </summary>
    /// <param name="index">Index of cloud to generate for</param>
    /// <param name="regenerate">True if regenerating</param>
    private void Generate(int index, bool regenerate)
    {
        Theme theme = _world.CurrentTheme;
        
        _clouds[index].mesh = meshes[Random.Range(0, meshes.Length)];

        if (regenerate)
        {
            // A recycled cloud re-enters at the far left, while first-time clouds are scattered
            // across the whole band so the sky is filled from the start.
            _clouds[index].position.x = -_range;
        }
        else
        {
            _clouds[index].position.x = Random.Range(-_range, _range);
        }
        
        _clouds[index].position.y = Random.Range(theme.cloudRange.x, theme.cloudRange.y);
        _clouds[index].position.z = Random.Range(zRange.x, zRange.y);
        _clouds[index].speed = Random.Range(theme.cloudSpeed.x, theme.cloudSpeed.y);
        _clouds[index].scale = Vector3.one * Random.Range(theme.cloudScale.x, theme.cloudScale.y);
        _clouds[index].transform = Matrix4x4.TRS(_clouds[index].position, Quaternion.identity, _clouds[index].scale);
        
        GenerateColor(index);
    }
    
    /// <summary>
    /// Generates cloud color
    /// </summary>
    /// <param name="index">Index of cloud to generate for</param>
    private void GenerateColor(int index)
    {
        // Normalizes depth to 0..1 for the gradient: with zRange (10, 30), a cloud at z 15 samples
        // the gradient at 0.25.
        float time = (_clouds[index].position.z - zRange.x) / (zRange.y - zRange.x);
        
        _clouds[index].render.material.SetColor(_varColor, _world.CurrentTheme.cloudGradient.Evaluate(time));
    }

    /// <summary>
    /// Called when object is initialized
    /// </summary>
    private void Awake()
    {
        _varColor = Shader.PropertyToID("_Color");
    }

    /// <summary>
    /// Called when object is destroyed
    /// </summary>
    private void OnDestroy()
    {
        // Configure also calls this before replacing the array, so it only releases the materials
        // and leaves _clouds in place.
        if (_clouds == null)
        {
            return;
        }
        
        for (int i = 0; i < _clouds.Length; i++)
        {
            if (_clouds[i].render.material != null)
            {
                Destroy(_clouds[i].render.material);
            }
        }
    }
    
    /// <summary>
    /// Per-cloud state; because this is a struct in an array, fields are changed in place through
    /// _clouds[i].
    /// </summary>
    private struct CloudLayer
    {
        public RenderParams render;
        public Mesh mesh;
        public Matrix4x4 transform;
        public Vector3 position;
        public Vector3 scale;
        public float speed;
    }
}
