/*
 * Deactivates its own GameObject as soon as Awake runs on it.
 */
using UnityEngine;


public class DisableOnAwake : MonoBehaviour
{
	#region Methods

	public void Awake()
	{
		gameObject.SetActive(false);
	}

	#endregion
}
