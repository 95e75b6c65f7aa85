/*
 * Adds a Combine command to the component's inspector context menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MeshCombine : MonoBehaviour
{
    [ContextMenu("Combine")]
    public void Combine()
    {
    }
}
