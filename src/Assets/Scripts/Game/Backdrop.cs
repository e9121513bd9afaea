/*
 * Builds and draws a procedural side-on background of layered hills, trees standing on those
 * hills, ground clutter and an optional skyline. Awake creates the meshes and render settings.
 * Configure sizes the hill buffers and tree slots from the world's current theme and picks the
 * skyline meshes. Reset then rebuilds geometry in a fixed order: hills first, because they place
 * trees into _treeLayers, then trees, which merge those slots, then clutter. LateUpdate submits
 * the meshes each frame, and every x position is a vertex column shifted so that column
 * vertexCount / 2 sits at x = 0.
 */
using UnityEngine;
using UnityEngine.Rendering;

// ========================================

public class Backdrop : MonoBehaviour
{
    /// <summary>
    /// vertexCount is the number of samples per hill edge, spaced one unit apart in x; it also
    /// sizes _treeFill and bounds where clutter can be placed.
    /// </summary>
    [Header("Hill Geometry")]
    public int vertexCount;
    /// <summary>
    /// The y of the flat bottom edge that every hill layer is filled down to.
    /// </summary>
    public float minimumHeight;
    /// <summary>
    /// The z step between hill layers; layer i sits at depthScale * (i + 1).
    /// </summary>
    public float depthScale;
    [Header("Hill Rendering")]
    public Material hillMaterial;

    /// <summary>
    /// treeOffset is a random vertical range added to a tree's base height; treeOffsetMax caps that
    /// result before the per-layer lift treeOffsetLayer is added.
    /// </summary>
    [Header("Tree Geometry")]
    public Vector2 treeOffset;
    public float treeOffsetMax;
    public float treeOffsetLayer;
    /// <summary>
    /// Added to a tree's scale once per hill layer index, so trees on layer i grow by i *
    /// treeScaleLayer.
    /// </summary>
    public float treeScaleLayer;
    [Header("Tree Rendering")]
    public Material treeMaterial;

    /// <summary>
    /// clutterDepth is the base z of clutter, to which each mesh's own depth is added.
    /// </summary>
    [Header("Clutter Rendering")]
    public float clutterDepth;
    public Material clutterMaterial;

    /// <summary>
    /// The z at which both skyline meshes are drawn.
    /// </summary>
    [Header("Skyline Rendering")]
    public float skylineDepth;
    public Material skylineMaterial;
    public Material skylineGlowMaterial;

    // ----------------------------------------
    struct ClutterEntry
    {
        /// <summary>
        /// One placed clutter mesh; entries are staged here, then merged into _clutterMesh.
        /// </summary>
        public Vector3 position;
        public Mesh mesh;
    }

    /// <summary>
    /// One tree slot filled by GenerateHills. The array is reused and only some slots get filled
    /// each round, so valid marks the slots in use.
    /// </summary>
    struct TreeLayer
    {
        public Mesh mesh;
        public Vector3 position;
        public Color color;
        public float scale;
        public bool valid;
    }

    // ----------------------------------------
    private World _world;

    private Mesh _hillMesh;
    private RenderParams _hillParams;
    /// <summary>
    /// For each layer, the hill buffers hold vertexCount top-edge vertices followed by vertexCount
    /// bottom-edge vertices; Configure sizes them.
    /// </summary>
    private Vector3[] _hillVertices;
    private Vector3[] _hillNormals;
    private Color[] _hillColors;
    private int[] _hillIndices;
    private TreeLayer[] _treeLayers;
    /// <summary>
    /// Per-column flags marking x positions already taken by a tree or its spacing margin, shared
    /// by all hill layers within one GenerateHills call.
    /// </summary>
    private bool[] _treeFill;

    private Mesh _treeMesh;
    private RenderParams _treeParams;

    private ClutterEntry[] _clutterEntries;
    private Mesh _clutterMesh;
    private RenderParams _clutterParams;

    private Material _skylineMaterial;
    private Material _skylineGlowMaterial;
    private Mesh _skylineMesh;
    private Mesh _skylineGlowMesh;
    private RenderParams _skylineParams;
    private RenderParams _skylineGlowParams;
    private Matrix4x4 _skylineGlowMatrix;
    private Matrix4x4 _skylineMatrix;
    /// <summary>
    /// Cached shader property ID for _Color, set in Awake.
    /// </summary>
    private int _varColor;

    // ========================================

    public void Configure(World world, bool rebuild)
    {
        // Runs after Awake, since it writes to _skylineMaterial, and before Reset. Each layer uses
        // 2 * vertexCount vertices and (vertexCount - 1) quads of two triangles each; for example,
        // vertexCount 64 with 3 layers gives 384 vertices and 63 * 6 * 3 = 1134 indices.
        Theme theme = world.CurrentTheme;
        _world = world;
        _hillVertices = new Vector3[vertexCount * 2 * theme.hillLayers];
        _hillNormals = new Vector3[vertexCount * 2 * theme.hillLayers];
        _hillColors = new Color[vertexCount * 2 * theme.hillLayers];
        _hillIndices = new int[(vertexCount - 1) * 2 * 3 * theme.hillLayers];
        // ----------------------------------------
        if (theme.treeCount.y > 0)
        {
            // One slot per possible tree, with treeCount.y as the upper bound; when it is zero or
            // less the array is null, which turns off both tree generation and tree drawing.
            _treeLayers = new TreeLayer[theme.treeCount.y];
        }
        else
        {
            _treeLayers = null;
        }
        // ----------------------------------------
        if (theme.skylineMesh != null)
        {
            // The colour goes into the copy made in Awake, so the shared material asset keeps its
            // own colour.
            _skylineMaterial.SetColor(_varColor, theme.skylineColor);
            _skylineMesh = theme.skylineMesh;
            _skylineGlowMesh = theme.skylineGlowMesh;
            _skylineMatrix = Matrix4x4.TRS(new Vector3(0.0f, 0.0f, skylineDepth), Quaternion.identity, Vector3.one);
            _skylineGlowMatrix = Matrix4x4.TRS(new Vector3(0.0f, 0.0f, skylineDepth), Quaternion.identity, Vector3.one);
        }
        else
        {
            _skylineMesh = null;
            _skylineGlowMesh = null;
        }
    }

    /// <summary>
    /// The order matters, because GenerateHills fills _treeLayers and GenerateTrees then reads it.
    /// </summary>
    public void Reset()
    {
        GenerateHills(_world.CurrentTheme);
        GenerateTrees(_world.CurrentTheme);
        GenerateClutter(_world.CurrentTheme);
    }

    // ========================================

    private void GenerateClutter(Theme theme)
    {
        // Walks the columns left to right, and each column gets a mesh with chance probability.
        // Every miss raises that chance by clutterIncrement and a hit resets it to clutterBase;
        // for example, with base 0.1 and increment 0.05, the column after four misses passes with
        // 0.3.
        int count = 0;
        int center = vertexCount / 2;
        float probability = theme.clutterBase;
        // ----------------------------------------
        MeshInfo unique = null;
        for (int i = 0; i < theme.clutterMeshes.Length; ++i)
        {
            if (theme.clutterMeshes[i].unique) { unique = theme.clutterMeshes[i]; }
        }
        // ----------------------------------------
        if (_clutterEntries == null || theme.clutterMax >= _clutterEntries.Length)
        {
            // The buffer is reused between resets and reallocated at clutterMax only when it is
            // missing or when clutterMax is not below its current length.
            _clutterEntries = new ClutterEntry[theme.clutterMax];
        }
        // ----------------------------------------
        bool uniqueUsed = false;
        int currentClass = -1;
        for (int i = 0; i < vertexCount; ++i)
        {
            if (Random.value > probability)
            {
                probability += theme.clutterIncrement;
                continue;
            }
            // ----------------------------------------
            float x = i - center;
            MeshInfo meshInfo = null;
            // When only one slot is left and the unique mesh hasn't appeared yet, it takes that
            // slot, with x pushed up to its minimum.
            if (!uniqueUsed && unique != null && count + 1 == theme.clutterMax)
            {
                meshInfo = unique;
                if (x < meshInfo.minimum) { x = meshInfo.minimum; }
            }
            else
            {
                // Rerolls while the mesh's minimum x lies beyond this column, while it is a unique
                // mesh already used, or while it repeats the previous classification; only the
                // classification test is bounded by k, which starts at four tries per mesh.
                meshInfo = theme.clutterMeshes[Random.Range(0, theme.clutterMeshes.Length)];
                // Give us a few iterations to find an appropriate mesh.
                int k = theme.clutterMeshes.Length * 4;
                while (meshInfo.minimum > x || (uniqueUsed && meshInfo.unique) || (currentClass != -1 && meshInfo.classification == currentClass && k > 0))
                {
                    meshInfo = theme.clutterMeshes[Random.Range(0, theme.clutterMeshes.Length)];
                    k -= 1;
                }
                // If we run out of attempts, just pick whatever is valid.
                if (k == 0)
                {
                    // The fallback scan takes the first mesh whose minimum fits and that is not an
                    // already used unique mesh.
                    for (int j = 0; j < theme.clutterMeshes.Length; ++j)
                    {
                        if (theme.clutterMeshes[j].minimum <= x && ((!uniqueUsed || !theme.clutterMeshes[j].unique)))
                        {
                            meshInfo = theme.clutterMeshes[j];
                            break;
                        }
                    }
                }
                // Remembered so that the next pick avoids the same classification.
                currentClass = meshInfo.classification;
            }
            // ----------------------------------------
            if (meshInfo.unique) { uniqueUsed = true; }
            _clutterEntries[count].mesh = meshInfo.mesh;
            _clutterEntries[count].position.x = x;
            _clutterEntries[count].position.y = 0.0f;
            _clutterEntries[count].position.z = clutterDepth + meshInfo.depth;
            // Reset loop-related values.
            probability = theme.clutterBase;
            // Skips clutterGap plus the mesh size on top of the loop's own increment so that
            // meshes don't overlap; for example, gap 2 and size 3 move the walk from column 10 to
            // column 16.
            i += theme.clutterGap + meshInfo.size;
            count += 1;
            if (count == theme.clutterMax) { break; }
        }
        // ----------------------------------------
        if (!uniqueUsed && unique != null)
        {
            _clutterEntries[count].mesh = unique.mesh;
            _clutterEntries[count].position.x = vertexCount - center - unique.size * 0.5f;
            _clutterEntries[count].position.y = 0.0f;
            _clutterEntries[count].position.z = clutterDepth;
            count += 1;
        }
        // ----------------------------------------
        CombineInstance[] combines = new CombineInstance[count];
        for (int i = 0; i < count; ++i)
        {
            combines[i].mesh = _clutterEntries[i].mesh;
            combines[i].subMeshIndex = 0;
            combines[i].transform = Matrix4x4.TRS(_clutterEntries[i].position, Quaternion.identity, Vector3.one);
        }
        _clutterMesh.CombineMeshes(combines);
    }

    private void GenerateTrees(Theme theme)
    {
        // Without tree slots, _treeMesh keeps its old contents and is not drawn.
        if (_treeLayers == null) { return; }
        // ----------------------------------------
        int vertexSum = 0;
        uint indexSum = 0;
        // The first pass totals the vertex counts and submesh-0 index counts of the valid slots,
        // so the merged arrays are allocated once.
        for (int i = 0; i < _treeLayers.Length; ++i)
        {
            if (_treeLayers[i].valid)
            {
                vertexSum += _treeLayers[i].mesh.vertexCount;
                indexSum += _treeLayers[i].mesh.GetIndexCount(0);
            }
        }
        // ----------------------------------------
        Vector3[] vertices = new Vector3[vertexSum];
        Vector3[] normals = new Vector3[vertexSum];
        Color[] colors = new Color[vertexSum];
        int[] indices = new int[indexSum];
        // ----------------------------------------
        int v = 0;
        int k = 0;
        for (int i = 0; i < _treeLayers.Length; ++i)
        {
            if (_treeLayers[i].valid)
            {
                Vector3[] treeVertices = _treeLayers[i].mesh.vertices;
                Color[] treeColors = _treeLayers[i].mesh.colors;
                int[] tris = _treeLayers[i].mesh.triangles;
                // ----------------------------------------
                int offset = v;
                // Each vertex is scaled about the mesh origin and moved to the slot position. Its
                // colour is the mesh colour times treeBlend plus the slot tint, with alpha forced
                // to 1; for example, mesh colour 0.5, blend 0.4 and tint 0.2 give 0.4.
                for (int j = 0; j < treeVertices.Length; ++j)
                {
                    vertices[v] = treeVertices[j] * _treeLayers[i].scale + _treeLayers[i].position;
                    normals[v] = Vector3.back;
                    colors[v] = treeColors[j] * theme.treeBlend + _treeLayers[i].color;
                    colors[v].a = 1.0f;
                    v += 1;
                }
                // ----------------------------------------
                for (int j = 0; j < tris.Length; ++j)
                {
                    // Each index is shifted by offset, the first merged vertex of this tree, so
                    // that it points into the combined array.
                    indices[k] = tris[j] + offset;
                    k += 1;
                }
            }
        }
        // ----------------------------------------
        _treeMesh.Clear();
        // The mesh is cleared first so that assigning a smaller vertex array doesn't clash with
        // old triangle indices.
        _treeMesh.vertices = vertices;
        _treeMesh.normals = normals;
        _treeMesh.colors = colors;
        _treeMesh.triangles = indices;
    }

    private void GenerateHills(Theme theme)
    {
        // Invalidates every tree slot before the layers below refill some of them.
        if (_treeLayers != null)
        {
            for (int i = 0; i < theme.treeCount.y; ++i)
            {
                _treeLayers[i].valid = false;
            }
        }
        // ----------------------------------------
        for (int i = 0; i < vertexCount; ++i)
        {
            // Column occupancy persists across all layers in this call, so trees on different
            // layers still keep their margins apart.
            _treeFill[i] = false;
        }
        // ----------------------------------------
        int center = vertexCount / 2;
        // Random.Range with ints excludes its upper bound, and the tree < treeCount - 1 test below
        // allows at most treeCount - 1 trees.
        int treeCount = Random.Range(theme.treeCount.x, theme.treeCount.y);
        // ----------------------------------------
        int triangle = 0;
        int vertex = 0;
        int tree = 0;
        float gradientTime = 0.0f;
        for (int i = 0; i < theme.hillLayers; ++i)
        {
            // Each layer is a cosine wave, y = amplitude * cos(frequency * (x - offset)) * (1 +
            // hyper * x) + height, where hyper scales the swing linearly across x and height gains
            // hillScale per layer.
            float amplitude = Random.Range(theme.hillA.x, theme.hillA.y);
            float frequency = Random.Range(theme.hillB.x, theme.hillB.y);
            float height = Random.Range(theme.hillC.x, theme.hillC.y) + (theme.hillScale * (i + 1));
            float offset = Random.Range(theme.hillD.x, theme.hillD.y);
            float hyper = Random.Range(theme.hillE.x, theme.hillE.y);
            // The gradient position advances 0.25 to 0.5 per layer, so later layers sample further
            // along both the hill gradient and the tree gradient.
            gradientTime = Random.Range(gradientTime + 0.25f, gradientTime + 0.50f);
            Color hillColor = theme.hillGradient.Evaluate(gradientTime);
            // ----------------------------------------
            Vector3 location = Vector3.zero;
            // Each layer sits depthScale further along z than the previous one.
            location.z = depthScale * (i + 1);
            for (int j = 0; j < vertexCount; ++j)
            {
                location.x = j - center;
                // For example, amplitude 2, frequency 0.1, offset 0, hyper 0.01 and height 5 at x
                // = 10 give 2 * cos(1) * 1.1 + 5 ≈ 6.19.
                location.y = amplitude * Mathf.Cos(frequency * (location.x - offset)) * (1.0f + hyper * location.x) + height;
                _hillVertices[vertex] = location;
                _hillNormals[vertex] = Vector3.back;
                _hillColors[vertex] = hillColor;
                // ----------------------------------------
                if (j > theme.treeGap && j < vertexCount - theme.treeGap)
                {
                    if (tree < treeCount - 1 && !_treeFill[j] && Random.value < theme.treeProbability)
                    {
                        for (int k = -theme.treeGap; k <= theme.treeGap; ++k)
                        {
                            // Marks the tree's own column and treeGap columns on either side as
                            // taken.
                            _treeFill[k + j] = true;
                        }
                        _treeLayers[tree].mesh = theme.treeMeshes[Random.Range(0, theme.treeMeshes.Length)];
                        _treeLayers[tree].color = theme.treeGradient.Evaluate(gradientTime);
                        _treeLayers[tree].scale = Random.Range(theme.treeScale.x, theme.treeScale.y);
                        _treeLayers[tree].scale += i * treeScaleLayer;
                        _treeLayers[tree].position.x = location.x;
                        // The tree's height is the hill top plus a random offset, capped at
                        // treeOffsetMax, then raised by i * treeOffsetLayer, then clamped so it is
                        // never above the hill surface. For example, top 6, offset -1, cap 8 and
                        // lift 0.5 on layer 2 give 5, then 6, which the clamp leaves at 6.
                        _treeLayers[tree].position.y = location.y + Random.Range(treeOffset.x, treeOffset.y);
                        if (_treeLayers[tree].position.y > treeOffsetMax) { _treeLayers[tree].position.y = treeOffsetMax; }
                        _treeLayers[tree].position.y += i * treeOffsetLayer;
                        if (_treeLayers[tree].position.y > location.y) { _treeLayers[tree].position.y = location.y; }
                        // Placed one unit further along z than its hill layer.
                        _treeLayers[tree].position.z = location.z + 1.0f;
                        _treeLayers[tree].valid = true;
                        tree += 1;
                    }
                }
                vertex += 1;
            }
            // ----------------------------------------
            for (int j = 0; j < vertexCount; ++j)
            {
                // The bottom row uses the same x columns at minimumHeight, so vertex j +
                // vertexCount lies directly under top vertex j.
                location.x = j - center;
                location.y = minimumHeight;
                _hillVertices[vertex] = location;
                _hillNormals[vertex] = Vector3.back;
                _hillColors[vertex] = hillColor;
                vertex += 1;
            }
            // ----------------------------------------
            int index = i * vertexCount * 2;
            // Each column pair forms a quad of two triangles from top j, top j + 1 and their
            // bottom partners, where index is this layer's first vertex. For example, with
            // vertexCount 64 on layer 1 at j = 0, the triangles are (128, 129, 192) and (129, 193,
            // 192).
            for (int j = 0; j < vertexCount - 1; ++j)
            {
                _hillIndices[triangle++] = index + j;
                _hillIndices[triangle++] = index + j + 1;
                _hillIndices[triangle++] = index + j + vertexCount;
                _hillIndices[triangle++] = index + j + 1;
                _hillIndices[triangle++] = index + j + 1 + vertexCount;
                _hillIndices[triangle++] = index + j + vertexCount;
            }
        }
        // ----------------------------------------
        _hillMesh.Clear();
        // The mesh is cleared before reassignment so that index data never refers past the new
        // vertex array.
        _hillMesh.vertices = _hillVertices;
        _hillMesh.normals = _hillNormals;
        _hillMesh.colors = _hillColors;
        _hillMesh.triangles = _hillIndices;
    }

    private void LateUpdate()
    {
        // Submits the meshes every frame without GameObjects. The tree mesh is skipped when there
        // are no tree slots, and the skyline meshes are drawn only when the theme supplied them,
        // at skylineDepth rather than the identity transform.
        Graphics.RenderMesh(ref _clutterParams, _clutterMesh, 0, Matrix4x4.identity);
        Graphics.RenderMesh(ref _hillParams, _hillMesh, 0, Matrix4x4.identity);
        if (_treeLayers != null)
        {
            Graphics.RenderMesh(ref _treeParams, _treeMesh, 0, Matrix4x4.identity);
        }
        if (_skylineMesh != null)
        {
            Graphics.RenderMesh(ref _skylineParams, _skylineMesh, 0, _skylineMatrix);
        }
        if (_skylineGlowMesh != null)
        {
            Graphics.RenderMesh(ref _skylineGlowParams, _skylineGlowMesh, 0, _skylineGlowMatrix);
        }
    }

    private void Awake()
    {
        // Creates the meshes and render settings once, and Configure and Reset depend on them.
        // _treeFill is sized here from vertexCount, so that value has to be set before Awake runs.
        _varColor = Shader.PropertyToID("_Color");
        // Hills.
        _hillMesh = new Mesh();
        _hillParams = new RenderParams(hillMaterial);
        _hillParams.receiveShadows = false;
        _hillParams.shadowCastingMode = ShadowCastingMode.Off;
        _treeFill = new bool[vertexCount];
        // Trees.
        _treeMesh = new Mesh();
        _treeParams = new RenderParams(treeMaterial);
        _treeParams.receiveShadows = false;
        _treeParams.shadowCastingMode = ShadowCastingMode.Off;
        // Clutter.
        _clutterMesh = new Mesh();
        _clutterParams = new RenderParams(clutterMaterial);
        _clutterParams.receiveShadows = true;
        _clutterParams.shadowCastingMode = ShadowCastingMode.Off;
        // Skyline.
        _hillParams = new RenderParams(hillMaterial);
        // The skyline materials are copied so that per-theme colour changes stay on this instance;
        // OnDestroy destroys these copies.
        _skylineMaterial = new Material(skylineMaterial);
        _skylineGlowMaterial = new Material(skylineGlowMaterial);
        _skylineMesh = null;
        _skylineGlowMesh = null;
        _skylineParams = new RenderParams(_skylineMaterial);
        _skylineParams.receiveShadows = false;
        _skylineParams.shadowCastingMode = ShadowCastingMode.Off;
        _skylineGlowParams = new RenderParams(_skylineGlowMaterial);
        _skylineGlowParams.receiveShadows = false;
        _skylineGlowParams.shadowCastingMode = ShadowCastingMode.Off;
    }

    private void OnDestroy()
    {
        // Destroys only the objects created in Awake; theme meshes and material assets are not
        // released here.
        if (_hillMesh != null) { Destroy(_hillMesh); };
        if (_treeMesh != null) { Destroy(_treeMesh); };
        if (_clutterMesh != null) { Destroy(_clutterMesh); };
        if (_skylineMaterial != null) { Destroy(_skylineMaterial); };
        if (_skylineGlowMaterial != null) { Destroy(_skylineGlowMaterial); };
    }
}
