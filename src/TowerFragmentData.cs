using UnityEngine;

public class TowerFragmentData : MonoBehaviour
{
	public Transform[] FragmentLocations;

	public struct FragmentLocation
	{
		public int FragmentId;
		public string Name;
		public Vector3 Position;
		public Quaternion Rotation;
		public Vector3 Scale;

		/// <summary>
		/// Resolves a fragment's world transform from the tower type's shared item data and the
		/// tower's parent for that id.
		/// </summary>
		public FragmentLocation(int fragId, ETower tower)
		{
			FragmentId = fragId;
            var type = tower.Type;
			var item = type.BakedFragmentShared.Items[fragId];
            var parent = tower.BakedFragmentData.Parents[fragId];
			
			Name = item.Name;
			if (parent != null)
			{
				Position = parent.TransformPoint(item.Position);
				Rotation = parent.rotation * item.Rotation;
			
				// The world scale on each of the item's axes is the length of that axis transformed
				// by the parent, multiplied by the item's own scale.
				Scale = Vector3.Scale
                    (	new Vector3(parent.TransformVector(item.Rotation * Vector3.right).magnitude,
									parent.TransformVector(item.Rotation * Vector3.up).magnitude,
									parent.TransformVector(item.Rotation * Vector3.forward).magnitude),
						item.Scale);
            }	
			else
			{
				// With no parent the fragment is placed at the origin at 1% scale, so it is
				// effectively hidden.
				Position = Vector3.zero;
				Rotation = Quaternion.identity;
				Scale = Vector3.one * 0.01f;
			}
		}

        public Matrix4x4 LocalMatrix
        {
			get
			{
				return Matrix4x4.TRS(Position, Rotation, Scale);
			}
		}
	}
}
