/*
 * Aligns a transition scene between two stages and toggles its pieces by progress. Each interface
 * pairs a stage with a pivot. Apply places this transform so that the chosen pivot coincides with
 * that stage's transform, taking position, rotation and uniform scale from the combined matrix.
 * SetVisibility shows each group only while the progress value lies strictly between the group's
 * start and end times.
 */
using System;
using UnityEngine;
using Debug = Debug2;

public class StageTransition : MonoBehaviour
{
	[Serializable]
	public struct VisibilityData
	{
		public Transform[] Transforms;

		public float StartTime;
		public float EndTime;
	}

	public StageTransition.Interface Entry;
	public StageTransition.Interface Exit;

	public VisibilityData[] VisibilityStates;

	public float CriticalLerp = 0.5f;
	
	[Serializable]
	public struct Interface
	{
		public Transform Pivot;
		public Stage Stage;
	}

	[ContextMenu("Set to entry")]
	public void SetToEntry()
	{
		Apply(Entry);
	}
	
	[ContextMenu("Set to exit")]
	public void SetToExit()
	{
		Apply(Exit);
	}

	public bool IsTransitionFor(Stage s0, Stage s1)
	{
		// Matches the stage pair in either order.
		return Entry.Stage == s0 && Exit.Stage == s1 || Entry.Stage == s1 && Exit.Stage == s0;
	}
	
	public Matrix4x4 GetInterfaceMatrix(Interface iface)
	{
		var sceneToIface = transform.worldToLocalMatrix * iface.Pivot.localToWorldMatrix;

		return sceneToIface;
	}

	private void Apply(Interface iface)
	{
		var stageToScene = iface.Stage.transform.localToWorldMatrix * Matrix4x4.Inverse(GetInterfaceMatrix(iface));

		transform.position = stageToScene.MultiplyPoint3x4(Vector3.zero);
		transform.rotation = GetFromMatrix(stageToScene);
		transform.localScale = Vector3.one * stageToScene.MultiplyVector(Vector3.right).magnitude;
	}
	
	public static Quaternion GetFromMatrix(Matrix4x4 mat)
	{
		
		return Quaternion.LookRotation(
			mat.MultiplyVector(Vector3.forward),
			mat.MultiplyVector(Vector3.up)
		);
	}

	public void SetVisibility(float lerp)
	{
		for (int i = 0; i < VisibilityStates.Length; i++)
		{
			var data = VisibilityStates[i];
			
			// For a group spanning 0.2 to 0.6, progress 0.4 shows it, while exactly 0.2 or 0.6
			// hides it.
			bool visible = lerp > data.StartTime && lerp < data.EndTime;

			for (int j = 0; j < data.Transforms.Length; j++)
			{
				data.Transforms[j].gameObject.SetActive(visible);
			}
		}
	}
}
