/*
 * Fragment visual that can take another fragment's shared mesh, shared materials and size; it also
 * runs in edit mode.
 */
using UnityEngine;

[ExecuteInEditMode]
public class TowerFragment : MonoBehaviour
{
    public MeshFilter MeshFilter;
    public MeshRenderer MeshRenderer;
    public Vector3 Size;

    public void CloneVisuals(TowerFragment other)
    {
        MeshFilter.sharedMesh = other.MeshFilter.sharedMesh;
        MeshRenderer.sharedMaterials = other.MeshRenderer.sharedMaterials;
        Size = other.Size;
    }
}
