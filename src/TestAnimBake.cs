/*
 * Bakes the object's skinned mesh ten times per frame into one mesh that is created once and
 * reused.
 */
using UnityEngine;

public class TestAnimBake : MonoBehaviour
{
    Mesh mesh;
    void Update()
    {
        if (mesh == null)
            mesh = new Mesh();

        var renderer = GetComponent<SkinnedMeshRenderer>();
        for (var i=0;i<10;i++)
            renderer.BakeMesh(mesh);
    }
}
