/*
 * One carousel entry: a rotating pivot and store links, with StoreURL returning the Android link.
 */
using UnityEngine;
using UnityEngine.UI;
using Debug = Debug2;
using TMPro;

public class VELVANORAdItem : MonoBehaviour
{
	public string StoreURLAndroid;
	public string StoreURLiOS;
	
	public Transform Pivot;
	
	public string StoreURL
	{
		get { return StoreURLAndroid; }
	}
}
