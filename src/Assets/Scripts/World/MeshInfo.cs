using UnityEngine;

/// <summary>
/// Class to store information on a mesh
/// </summary>
[System.Serializable]
public class MeshInfo
{
    /// <summary>
    /// Serializable, so each entry in Theme.clutterMeshes is saved and edited inline with its
    /// theme.
    /// </summary>
    public Mesh mesh; // Mesh
    public int size; // Size of mesh
    public int classification; // Class types mesh should generate near
    public float minimum; // Minimum distance from another clutter mesh
    public float depth; // Z-Depth of the mesh
    public bool unique; // Unique within a cluster
}
