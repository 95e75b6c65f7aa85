/*
 * Stores a list of runtime platforms and an Enable flag; it declares no methods.
 */
using UnityEngine;


public class DestroyPlatform : MonoBehaviour
{
	#region Variables

	public RuntimePlatform[] Platforms;
	public bool Enable = true;

	#endregion
}
