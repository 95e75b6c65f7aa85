/*
 * On Awake, converts a drag threshold in inches to pixels with the screen's DPI, rounding up, and
 * sets it on the event system.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EventSystemThreshold : MonoBehaviour
{
	public EventSystem EventSystem;
	public float DragThesholdInches = 0.1f;

	public void Awake()
	{
		EventSystem.pixelDragThreshold = Mathf.CeilToInt(DragThesholdInches * Screen.dpi);
	}
}
