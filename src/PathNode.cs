/*
 * Path graph node whose Distances holds each NextNodes link's length, matched by index.
 */
using UnityEngine;

public class PathNode : MonoBehaviour
{
	public PathNode[] NextNodes;
	public float[] Distances;
}
