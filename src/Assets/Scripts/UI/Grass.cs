using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Manages rendering for grass
/// </summary>
public class Grass : MonoBehaviour
{
    [Header("Geometry")]
    public float width; // Width across
    public Vector2 rotation; // Minimum and maximum rotation for blades
    public float zDepth; // Z depth
    
    [Header("Render")]
    public Material materialNormal; // Material for blades
    public Material materialLow; // Material for blades
    /// <summary>
    /// mesh, qualityScale, qualityScaleMobile, clusterSizeScale and clusterRadiusScale are indexed
    /// by (int)QualityLevel, so each needs an entry for every level in use.
    /// </summary>
    public Mesh[] mesh; // Mesh for blades at each quality level
    public float[] qualityScale; // Blade scale at each quality level
    public float[] qualityScaleMobile; // Blade scale at each quality level
    public float[] clusterSizeScale; // Cluster size scale at each quality level
    public float[] clusterRadiusScale; // Cluster radius scale at each quality level
    
    /// <summary>
    /// Set in Awake. Configure and Generate read it, so neither may run before Awake.
    /// </summary>
    private Settings _settings;
    private World _world; // Game world
    private Matrix4x4[] _transforms; // Transforms
    private Vector4[] _colors; // Blade per instance colors
    private RenderParams _renderParams; // Render parameters
    private MaterialPropertyBlock _materialProperties; // Material properties
    private Mesh _mesh; // Mesh being used
    private int _foliageCount; // Number of foliage game objects
    private int _varColor; // Variable for color
    private int _varColors; // Variable for colors

    /// <summary>
    /// Configures grass
    /// </summary>
    /// <param name="world">Level world</param>
    /// <param name="type">Foliage type to represent</param>
    public void Configure(World world, FoliageType type, bool rebuild)
    {
        _world = world;

        // Grab number to generate from type
        if (type == FoliageType.Grass)
        {
            _foliageCount = world.CurrentTheme.grassCount;
        }
        else
        {
            _foliageCount = world.CurrentTheme.flowerCount;
        }

        // Adjust for quality setting
        QualityLevel level = _settings.RenderQuality;
        float scale = qualityScale[(int)level];

        if (Platform.IsMobilePlatform() == true)
        {
            scale = qualityScaleMobile[(int)level];
        }
        
        // Truncates toward zero: 120 blades at scale 0.25 give 30, while 3 at 0.3 give 0 and end
        // Configure before anything is allocated.
        _foliageCount = (int)(_foliageCount * scale);

        if (_foliageCount == 0)
        {
            // Generate and LateUpdate test _foliageCount first, so the arrays and property block
            // left unset on this path are never touched.
            return;
        }
        
        _materialProperties = new MaterialPropertyBlock();
        // RenderParams is a struct held in a field, so this stores the block in the copy used for
        // drawing. The block itself is shared, so values Generate sets later reach rendering
        // without assigning it again.
        _renderParams.matProps = _materialProperties;
        // Only allocated here. Positions and colors are filled when Reset calls Generate.
        _transforms = new Matrix4x4[_foliageCount];
        _colors = new Vector4[_foliageCount];

        _mesh = mesh[(int)_settings.RenderQuality];

        if (level == QualityLevel.Low)
        {
            _renderParams.material = materialLow;
        }
        else
        {
            _renderParams.material = materialNormal;
        }
    }

    /// <summary>
    /// Regenerates the grass, used for new flower colors
    /// </summary>
    /// <param name="type">Type of foliage</param>
    public void Reset(FoliageType type)
    {
        Generate(_world.CurrentTheme, type);
    }

    /// <summary>
    /// Generates grass positions, and colors
    /// </summary>
    /// <param name="theme">Theme to use for colors</param>
    /// <param name="type">Type of foliage</param>
    private void Generate(Theme theme, FoliageType type)
    {
        if (_foliageCount <= 0)
        {
            return;
        }
        
        QualityLevel quality = _settings.RenderQuality;
        Vector3 position = transform.position;
        Vector3 scale = Vector3.one;

        // Generate transforms
        int index = 0;
        while (index < _foliageCount)
        {
            // The cluster centre spans -width to width in x; y keeps the object's position.
            position.x = Random.Range(-width, width);

            // One color per cluster, taken from grassColors for flowers too. An empty grassColors
            // makes this 0, and the index below throws.
            int colorIndex = Random.Range(0, theme.grassColors.Length);
            int clusterSize = 0;
            float clusterRadius = 0f;

            // Select cluster parameters from theme based on type
            if (type == FoliageType.Grass)
            {
                // The int overload of Random.Range excludes the maximum, so a size range of (2, 5)
                // yields 2 to 4.
                clusterSize = Random.Range(theme.grassClusterSize.x, theme.grassClusterSize.y);
                clusterRadius = Random.Range(theme.grassClusterRadius.x, theme.grassClusterRadius.y);
            }
            else
            {
                clusterSize = Random.Range(theme.flowerClusterSize.x, theme.flowerClusterSize.y);
                clusterRadius = Random.Range(theme.flowerClusterRadius.x, theme.flowerClusterRadius.y);
            }
            
            // Truncates: 5 at scale 0.5 gives 2. The floor of 1 below keeps index advancing on
            // every pass; with a size of 0 the outer loop would never end.
            clusterSize = (int)(clusterSize * clusterSizeScale[(int)quality]);
            
            if (clusterSize <= 0)
            {
                clusterSize = 1;
            }

            clusterRadius *= clusterRadiusScale[(int)quality];

            if (type == FoliageType.Grass)
            {
                scale.y = Random.Range(theme.grassClusterStretch.x, theme.grassClusterStretch.y);
            }
            else
            {
                scale.y = Random.Range(theme.flowerClusterStretch.x, theme.flowerClusterStretch.y);
            }
            
            // Generate cluster
            while (clusterSize-- > 0)
            {
                // The decrement in the loop test still runs, so this drains the rest of the last
                // cluster without writing past the arrays.
                if (index >= _foliageCount)
                {
                    continue;
                }

                // The square root spreads points evenly over the disc's area. Only the x offset is
                // used, so blades gather toward the cluster centre.
                float r = clusterRadius * Mathf.Sqrt(Random.value);
                float theta = Random.value * Mathf.PI * 2f;

                Vector3 finalPosition = position;
                finalPosition.x += r * Mathf.Cos(theta);
                finalPosition.z = transform.position.z + zDepth;
                
                // Scale changes with position
                float instanceScale = 0f;

                // Select scale based on type
                if (type == FoliageType.Grass)
                {
                    instanceScale = Random.Range(theme.grassScale.x, theme.grassScale.y);
                    // Larger blades get a larger z: with a scale range of (0.5, 1.5), a blade at
                    // 1.2 adds (1.2 - 0.5) * 2 = 1.4.
                    finalPosition.z += (instanceScale - theme.grassScale.x) * 2f;
                }
                else
                {
                    instanceScale = Random.Range(theme.flowerScale.x, theme.flowerScale.y);
                    finalPosition.z += (instanceScale - theme.flowerScale.x) * 2f;
                }
                
                // The angle is in degrees about the z axis. The matrix scales by the cluster
                // stretch times instanceScale, so a stretch of 1.5 and a scale of 0.8 give (0.8,
                // 1.2, 0.8).
                float rotationInstance = Random.Range(rotation.x, rotation.y);

                // Setup instance data
                _transforms[index] = Matrix4x4.TRS(finalPosition, Quaternion.AngleAxis(rotationInstance, Vector3.forward), scale * instanceScale);
                _colors[index] = theme.grassColors[colorIndex];

                index++;
            }
        }

        // Color for flower
        if (type == FoliageType.Flower)
        {
            _materialProperties.SetColor(_varColor, theme.flowerColor);
        }
        
        // One color per instance, in _transforms order. Unity fixes a property array's length at
        // its first set on a block; Configure makes a new block, so a new count takes effect.
        _materialProperties.SetVectorArray(_varColors, _colors);
    }
    
    /// <summary>
    /// Renders the grass
    /// </summary>
    private void LateUpdate()
    {
        if (_foliageCount <= 0)
        {
            return;
        }
        
        Graphics.RenderMeshInstanced(_renderParams, _mesh, 0, _transforms);
    }
    
    /// <summary>
    /// Called when object is initialized
    /// </summary>
    private void Awake()
    {
        // Configure replaces the material by quality. The layer is read once here, so later layer
        // changes are not picked up.
        _renderParams = new RenderParams(materialNormal);
        _renderParams.shadowCastingMode = ShadowCastingMode.On;
        _renderParams.layer = gameObject.layer;

        _varColor = Shader.PropertyToID("_Color");
        _varColors = Shader.PropertyToID("_Colors");

        _settings = Settings.Instance;
    }
}
