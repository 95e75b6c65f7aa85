/*
 * Serialized data for a texture pack. Per-node bindings record each node's renderers with their
 * original meshes and materials, and the atlas list pairs textures with rects. Inspector settings
 * and execution flags sit alongside, with no methods acting on them here.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class BCTexturePack : MonoBehaviour
{
    #region Data

    [System.Serializable]
    public struct NodeBinding
    {
        #region Inspector

        // Stored Nodes
        public BCNode Node;
        public MeshRenderer[] Renderers;
        
        // Originals
        public Mesh[] OriginalMeshes;
        
        // For multi-materials
        [System.Serializable]
        public struct MaterialSet
        {
            public Material[] Materials;
        }
        /// <summary>
        /// Each material array is wrapped in a struct because Unity's serializer does not handle
        /// arrays of arrays directly.
        /// </summary>
        public MaterialSet[] OriginalMaterials;

        #endregion
    }

    [System.Serializable]
    public struct PackData
    {
        public Texture2D Texture;
        public Rect Rect;
    }

    #endregion

    #region Inspector

    public List<NodeBinding> Nodes = new List<NodeBinding>();

    public int Size = 1024;

    public Material BlitMaterial;
    public Material SharedMaterial;

    // Execution
    public bool Prepare;
    public bool Process;
    public bool Unprocess;

    // Optional materials to exclude from the optimisation check
    public Material[] ExcludeMaterials;

    // Atlas
    public List<PackData> Atlas;
    private Texture2D AtlasTexture;

    #endregion

    public const float  Scale = 50;
}
