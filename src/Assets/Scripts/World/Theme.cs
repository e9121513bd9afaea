using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Generic structure to store the settings of a visual theme
/// </summary>
[System.Serializable]
public class Theme
{
    [Header("Info")]
    public ThemeType type; // Style of hillscape to represent
    public string name; // Display name of theme
    public ThemeWeatherType weather; // Weather to generate
    public Sprite[] covers; // Cover art for theme
    public bool bloom; // Should this theme enable bloom
    public bool enabled; // Enabled for play or hidden?
    
    [Header("Colors")]
    public Color skyColor; // Color of the sky
    public Color skylineColor; // Color of the skyline
    public Gradient cloudGradient; // Cloud colors
    public Gradient hillGradient; // Hills gradient
    public Gradient treeGradient; // Tree leaf color gradient
    public Color[] grassColors; // Colors to generate grass with at random
    public Color flowerColor; // Color to tint flowers with
    public Color groundTopColor; // Ground top color
    public Color groundBottomColor; // Ground bottom color
    public float sunTemperature; // Sun's color temperature
    public float sunIntensity; // Sun light intensity
    
    [Header("Hills")]
    public Vector2 hillA; // Left edge minimum, maximum height
    public Vector2 hillB; // Left middle minimum, maximum height
    public Vector2 hillC; // Middle minimum, maximum height
    public Vector2 hillD; // Right middle minimum, maximum height
    public Vector2 hillE; // Right edge minimum, maximum height
    public float hillScale; // Scale factor on y-axis for each layer
    public int hillLayers; // Number of layers to generate
    
    [Header("Trees")]
    public Mesh[] treeMeshes; // Tree meshes
    public Vector2Int treeCount; // Number of trees to generate
    public Vector2 treeScale; // Min and max scale of tree meshes
    public float treeProbability; // Probability of tree at a cluster
    public int treeGap; // Gap between trees
    public float treeBlend; // Depth shift
    
    [Header("Foliage")]
    public int grassCount; // Number of grass meshes to generate
    public Vector2 grassScale; // Range to random grass size
    public Vector2Int grassClusterSize;
    public Vector2Int grassClusterRadius;
    public Vector2 grassClusterStretch;
    public int flowerCount; // Number of flower meshes to generate
    public Vector2 flowerScale; // Range to random flower size
    public Vector2Int flowerClusterSize;
    public Vector2 flowerClusterRadius;
    public Vector2 flowerClusterStretch;
    
    [Header("Clutter")]
    public int clutterMax; // Maximum number of clutter objects to generate
    public float clutterBase; // Base spawn probability of a clutter item
    public float clutterIncrement; // Size increment (number of clutter are randomized based on size)
    public int clutterGap; // How many places to leave a gap between an item
    public MeshInfo[] clutterMeshes; // Clutter meshes to generate
    
    [Header("Skyline")]
    public Mesh skylineMesh; // Skyline mesh
    public Mesh skylineGlowMesh; // Skyline glow mesh
    
    [Header("Clouds")]
    public int cloudCount; // Number of clouds to generate
    public Vector2 cloudSpeed; // Min and max speed of clouds
    public Vector2 cloudScale; // Min and max scale of clouds
    public Vector2 cloudRange; // Min and max vertical offset of clouds
    
    [Header("Critters")]
    public Mesh[] critterHatMeshes; // Critter hat options
    public float critterHatProbability; // Probability for critter hat
    public Mesh[] critterScarfMeshes; // Critter scarf options
    public float critterScarfProbability; // Probability for critter scarfs
    public Mesh[] critterBootMeshes; // Critter boot options
    public float critterBootProbability; // Probability for critter boots
    public Mesh[] critterGoggleMeshes; // Critter goggles options, no probability

    [Header("Slingshot")]
    public Mesh stumpMesh;
    
    /// <summary>
    /// Randomly selects a critter hat mesh
    /// </summary>
    /// <param name="index">Previous index value</param>
    /// <param name="randomize">Randomize again?</param>
    /// <returns>Critter hat mesh</returns>
    public Mesh CritterHatMesh(ref int index, bool randomize)
    {
        // The caller keeps index so the same hat persists between calls; it is re-rolled on
        // request or when it lies past the end of the array.
        if (randomize || index >= critterHatMeshes.Length)
        {
            // Random.value is drawn before the length check, so the random sequence advances even
            // with no meshes. A probability of 0 always yields none. The empty check is needed
            // because Random.Range(0, 0) returns 0, which would index an empty array.
            if (Random.value >= critterHatProbability || critterHatMeshes.Length == 0)
            {
                // -1 marks no hat; it is kept, not re-rolled, on later calls without randomize.
                index = -1;
            }
            else
            {
                // The integer Random.Range excludes its maximum, so index is always a valid slot.
                index = Random.Range(0, critterHatMeshes.Length);
            }
        }

        if (index < 0)
        {
            return null;
        }

        return critterHatMeshes[index];
    }
    
    /// <summary>
    /// Randomly selects a critter scarf mesh
    /// </summary>
    /// <param name="index">Previous index value</param>
    /// <param name="randomize">Randomize again?</param>
    /// <returns>Critter scarf mesh</returns>
    public Mesh CritterScarfMesh(ref int index, bool randomize)
    {
        // Same selection rules as CritterHatMesh.
        if (randomize || index >= critterScarfMeshes.Length)
        {
            if (Random.value >= critterScarfProbability || critterScarfMeshes.Length == 0)
            {
                index = -1;
            }
            else
            {
                index = Random.Range(0, critterScarfMeshes.Length);
            }
        }

        if (index < 0)
        {
            return null;
        }

        return critterScarfMeshes[index];
    }
    
    /// <summary>
    /// Randomly selects a critter boot mesh
    /// </summary>
    /// <param name="index">Previous index value</param>
    /// <param name="randomize">Randomize again?</param>
    /// <returns>Critter boot mesh</returns>
    public Mesh CritterBootMesh(ref int index, bool randomize)
    {
        // Same selection rules as CritterHatMesh.
        if (randomize || index >= critterBootMeshes.Length)
        {
            if (Random.value >= critterBootProbability || critterBootMeshes.Length == 0)
            {
                index = -1;
            }
            else
            {
                index = Random.Range(0, critterBootMeshes.Length);
            }
        }

        if (index < 0)
        {
            return null;
        }

        return critterBootMeshes[index];
    }
    
    /// <summary>
    /// Randomly selects a critter goggle mesh
    /// </summary>
    /// <param name="index">Previous index value</param>
    /// <param name="randomize">Randomize again?</param>
    /// <returns>Critter goggle mesh</returns>
    public Mesh CritterGoggleMesh(ref int index, bool randomize)
    {
        if (randomize || index >= critterGoggleMeshes.Length)
        {
            // Goggles have no probability field, so the chance is fixed at one half.
            if (Random.value >= 0.5f || critterGoggleMeshes.Length == 0)
            {
                index = -1;
            }
            else
            {
                index = Random.Range(0, critterGoggleMeshes.Length);
            }
        }

        if (index < 0)
        {
            return null;
        }

        return critterGoggleMeshes[index];
    }

    /// <summary>
    /// Returns a random cover image
    /// </summary>
    /// <returns>Cover art sprite</returns>
    public Sprite Cover()
    {
        // covers must not be empty: Random.Range(0, 0) returns 0 and the lookup would throw.
        return covers[Random.Range(0, covers.Length)];
    }
}
