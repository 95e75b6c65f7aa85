/*
 * Builds curved paths from PathNode links and moves walkers along them. OnDrawGizmos collects the
 * child nodes, stores each link's straight-line length in Distances and draws the curves. Walker
 * reads those lengths to turn distances in world units into progress along a link. A walker picks
 * branches from the bits of its random seed and rotates the seed at every node, so its whole route
 * is fixed by that seed.
 */
using UnityEngine;
using System.Linq;

public class Pathing : MonoBehaviour
{
	public PathNode[] EntryNodes;
	public PathNode[] Nodes;
	
	public Walker BeginWalker()
	{
		// Starts at a random entry node with a fresh seed.
		Walker walker = new Walker(EntryNodes.SelectRandom());
		return walker;
	}
	
	public void OnDrawGizmos()
	{
		// Nodes is refreshed from the children on every gizmo pass.
		Nodes = GetComponentsInChildren<PathNode>();
		
		foreach(PathNode n0 in Nodes)
		{
			if(n0.NextNodes == null || n0.NextNodes.Length == 0)
				continue;
			
			// Distances is parallel to NextNodes, and null links keep a length of 0.
			n0.Distances = new float[n0.NextNodes.Length];
			
			for(int i=0; i<n0.NextNodes.Length; i++)
			{
				PathNode n1 = n0.NextNodes[i];
				
				if(n1 == null)
					continue;
				
				n0.Distances[i] = Vector3.Distance(n0.transform.position, n1.transform.position);
				
				// Each link is drawn as ten short segments of the curve.
				for(float t=0; t<1f; t+=0.1f)
				{
					var pos0 = Interpolate(n0, n1, t);
					var pos1 = Interpolate(n0, n1, t+0.1f);
					
					Gizmos.DrawLine(pos0, pos1);
					
					using(new GizmosExt.GizmosColor(Color.red))
					{
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Eases between the two positions and adds a tangent offset along each node's local forward
	/// axis, sized to half the link length. The factor t(1-t)/0.5 is zero at both ends and 0.5 at t
	/// = 0.5, so the curve passes through both nodes and bows most at the middle.
	/// </summary>
	static Vector3 Interpolate(PathNode n0, PathNode n1, float interpolate)
	{
		Vector3 pos0 = n0.transform.position;
		Vector3 pos1 = n1.transform.position;
		
		float distance = Vector3.Distance(pos0, pos1);
		
		Vector3 tan0 = n0.transform.TransformDirection(new Vector3(0f, 0f, distance * +0.5f));
		Vector3 tan1 = n1.transform.TransformDirection(new Vector3(0f, 0f, distance * -0.5f));
		
		float lerp = Easing.PowerInOut(0f, 1f, 2f, interpolate);
		Vector3 tan = Vector3.Lerp(tan0, tan1, lerp);
		
		return Vector3.Lerp(pos0, pos1, lerp) + tan * interpolate * (1f - interpolate) / 0.5f;
	}
	
	/// <summary>
	/// Blends the two nodes' up vectors; the result serves as the up hint when orienting.
	/// </summary>
	static Vector3 InterpolateN(PathNode n0, PathNode n1, float interpolate)
	{
		return Vector3.Lerp(n0.transform.up, n1.transform.up, interpolate);
	}
	
	public struct Walker
	{
		public PathNode Node;
		public float Progress;
		public uint Seed;
		
		public Walker(PathNode node)
		{
			Node = node;
			Progress = 0f;
			// Two 16-bit random values are joined into a 32-bit seed.
			Seed = (uint)((Random.Range(0, 65536) << 16) | Random.Range(0, 65536));
		}
		
		/// <summary>
		/// Node needs at least one next node, since the modulo divides by their count. The low 8
		/// bits of the seed pick the branch: a low byte of 7 with 3 branches gives index 1.
		/// </summary>
		public int NextIndex { get { return (int)(Seed & ((1 << 8) - 1)) % Node.NextNodes.Length; } }
		
		public PathNode Next { get { return Node.NextNodes[NextIndex]; } }
		public bool IsValid { get { return Node != null; } }
		public bool IsAtEnd { get { return Progress >= 1f && Next.NextNodes.Length == 0; } }
		
		public Vector3 GetPosition(float progress = 0f)
		{
			// A positive progress looks ahead on a copy, so this walker does not move.
			if(progress > 0f)
			{
				Walker walker = this;
				walker.MoveForward(progress);
				return walker.GetPosition();
			}
			else
			{
				return Interpolate(Node, Next, Progress);
			}
		}
		
		public Vector3 GetNormal()
		{
			return InterpolateN(Node, Next, Progress);
		}
		
		public float DistanceToNext()
		{
			return (1f - Progress) * Node.Distances[NextIndex];
		}
		
		/// <summary>
		/// Returns the distance left on the current link. Entering a node with branches resets
		/// Progress and rotates the seed right by 3 bits, so the next choice uses different bits;
		/// on the last link Progress stays at 1.
		/// </summary>
		public float MoveToNext()
		{
			float distance = DistanceToNext();
			
			if(Next.NextNodes.Length > 0)
			{
				Progress = 0f;
				Node = Next;
				Seed = (Seed >> 3) | (Seed << (32 - 3));
			}
			else
			{
				Progress = 1f;
			}
			
			return distance;
		}
		
		/// <summary>
		/// Backward moves stay within the current link and stop at its start. Forward moves can
		/// cross links: at Progress 0.5 on a 10-unit link, an amount of 8 spends 5 reaching the
		/// next node and the remaining 3 on the next link.
		/// </summary>
		public void MoveForward(float amount)
		{
			if(amount < -0.0001f)
			{
				float distance = Node.Distances[NextIndex];
				Progress = Mathf.Max(0f, Progress + amount / distance);
			}
			
			while(amount > 0.0001f)
			{
				float distance = Node.Distances[NextIndex];
				float toDestination = (1f - Progress) * distance;
				
				if(toDestination <= amount)
				{
					amount -= MoveToNext();
					if(IsAtEnd)
						break;
				}
				else
				{
					Progress += amount / distance;
					break;
				}
			}
		}
		
		/// <summary>
		/// Places the transform midway between the current point and the point delta ahead, facing
		/// the point ahead; the transform must have a parent.
		/// </summary>
		public void PushToTransform(Transform transform, float delta)
		{
			Transform parent = transform.parent;
			
			Walker walker0 = this;
			if(delta != 0f) walker0.MoveForward(delta);
			
			Vector3 startPos = GetPosition();
			Vector3 toPos = walker0.GetPosition();
			
			transform.localPosition = parent.InverseTransformPoint((startPos + toPos) / 2f);
			transform.LookAt(toPos, GetNormal());
		}
		
		/// <summary>
		/// Sums link distances on a copy that follows this seed's branches; the first term is only
		/// the rest of the current link.
		/// </summary>
		public float EstimateRemaining()
		{
			float distance = 0f;
			
			Walker walker = this;
			while(walker.IsAtEnd == false)
			{
				distance += walker.MoveToNext();
			}
			
			return distance;
		}
	}
}
