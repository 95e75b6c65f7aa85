/*
 * Stores a Sphere transform and Radius; also runs in edit mode.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class LockSphere : MonoBehaviour
{
    public Transform Sphere;
    public float Radius = 10f;
}
