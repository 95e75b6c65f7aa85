/*
 * Runs a timed carousel ad. Show starts a countdown, and Update eases a fractional item position
 * toward the target index and draws the clock, items, title and install group from it. DeltaItem
 * moves the target by whole steps and wraps the target and the current position together, so the
 * carousel does not jump. When the countdown ends, the clock shrinks and fades over half a second.
 * VisitStore opens the store link of the item at the wrapped target.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Debug = Debug2;
using TMPro;
public class VELVANORAd : MonoBehaviour
{
	public VELVANORAdItem[] Items;
	public Graphic[] VELVANORItems;
	
	public TMP_Text TXT_Title;
	public CanvasGroup GRP_Install;

	public Text TXT_Clock;
	public Image IMG_Clock;

	private float itemF;
	private int itemI;
	private float itemChangeTime;

	private float showTime;
	[NonSerialized]
	public float Duration;
	
	public float TimeSinceItem
	{
		get { return Time.time - itemChangeTime; }
	}

	public float TimeSinceShow
	{
		get { return Time.time - showTime; }
	}
	
	
	[ContextMenu("Show")]
	public void Show() { Show(10f); }
	
	public void Show(float duration)
	{
		Duration = duration;
		showTime = Time.time;
		
		gameObject.SetActive(true);
	}

	public void Update()
	{
		itemF = Mathf.Lerp(itemF, itemI, Easing.StatefulPowerInOut(TimeSinceItem, Time.deltaTime, 1f / 2f, 3f));

		var duration = TimeSpan.FromSeconds(Mathf.Max(0f, Duration - TimeSinceShow));
		TXT_Clock.text = Mathf.FloorToInt((float)duration.TotalMinutes) + ":" + duration.Seconds.ToString("00");
		
		float lateShow = TimeSinceShow - Duration;
		float clockLerp = Easing.PowerIn(0f, 1f, 2f, Mathf.InverseLerp(0f, 0.5f, lateShow));

		SetPivotX(TXT_Clock.rectTransform, Mathf.Lerp(0.5f, 0.3f, clockLerp));
		SetPivotX(IMG_Clock.rectTransform, Mathf.Lerp(0f, 1f, clockLerp));

		SetAlpha(TXT_Clock, Mathf.InverseLerp(1f, 0.3f, clockLerp));
		SetAlpha(IMG_Clock, Mathf.InverseLerp(1f, 0.3f, clockLerp));
		
		TXT_Clock.transform.localScale = Vector3.one * Mathf.Lerp(1f, 0.3f, clockLerp);

		// Only the two items bracketing the fractional position are shown; at itemF 2.4 with five
		// items, items 2 and 3 are active.
		int iUp = Repeat(Mathf.FloorToInt(itemF), Items.Length);
		int iDn = Repeat(Mathf.CeilToInt(itemF), Items.Length);
		
		for (int i = 0; i < Items.Length; i++)
		{
			var item = Items[i];
			bool isAnyActive = i == iUp || i == iDn;

			if (isAnyActive && !item.gameObject.activeSelf)
			{
				item.Pivot.localRotation = Quaternion.identity;
			}

			item.gameObject.SetActive(isAnyActive);
			
			if (isAnyActive)
			{
				var rt = (RectTransform)item.transform;
				// Round gives the shortest wrapped distance, so at itemF 4.8 with five items, item
				// 0 sits 0.2 widths right rather than 4.8 left.
				var ro = Round(itemF - i, Items.Length);
				
				SetAnchorOffsetX(rt, -ro);
			}
		}

		int itemIC = Mathf.RoundToInt(itemF);
		var itemC = Items[Repeat(itemIC, Items.Length)];

		// Title alpha is 1 at a whole index and 0 halfway between, for example 0.4 at itemF 2.3.
		float titleAlpha = 1f - 2f * Mathf.Abs(itemF - itemIC);

		TXT_Title.text = itemC.name;
		TXT_Title.color = TXT_Title.color.SetA(GetActiveL(1f) * titleAlpha);
		GRP_Install.alpha = GetActiveL(1.4f) * titleAlpha;
		
		if (itemC != null)
		{
			float prevTime = TimeSinceItem - Time.deltaTime;
			float currTime = TimeSinceItem;
			
			// Spin is applied as the change in an accumulated angle between last frame and now,
			// starting half a second after the item change.
			float prevZRotation = GetPRotation(prevTime) * Mathf.Rad2Deg;
			float currZRotation = GetPRotation(currTime) * Mathf.Rad2Deg;

			itemC.Pivot.Rotate(itemC.Pivot.up, currZRotation - prevZRotation, Space.Self);
		}
		
	}

	private float GetPRotation(float time)
	{
		time = Mathf.Max(0f, time - 0.5f);
		return time*time/(time + 1f);
	}
	
	private int Repeat(int v, int length)
	{
		// Floor-style modulo for negatives: Repeat(-1, 5) shifts by -4, gets bracket -5 and
		// returns 4.
		int shift = v >= 0 ? 0 : (-length + 1);
		int bracket = (v + shift) / length * length;
		
		return v - bracket;
	}
	
	private void SetAnchorOffsetX(RectTransform rt, float off)
	{
		rt.anchorMin = rt.anchorMin.OX(off);
		rt.anchorMax = rt.anchorMax.OX(1f + off);
	}

	private float Round(float v, int length)
	{
		return v - Mathf.Round(v / length) * length; 
	}

	private void SetAlpha(Graphic graphic, float alpha)
	{
		graphic.color = graphic.color.SetA(alpha);
	}

	private void SetAlpha(CanvasGroup group, float alpha)
	{
		group.alpha = alpha;
	}
	
	private void SetPivotX(RectTransform rt, float pivX)
	{
		rt.pivot = rt.pivot.OX(pivX);
	}

	private float GetActiveL(float toff)
	{
		return Mathf.InverseLerp(0f, 0.3f, TimeSinceShow - toff);
	}

	public void DeltaItem(int delta)
	{
		itemI += delta;

		// Wrapping shifts itemF by the same whole multiple, so from itemI 4 with five items, a +1
		// step gives itemI 0 and lowers itemF by 5.
		int wrap = Mathf.FloorToInt(itemI / (float)Items.Length) * Items.Length;

		itemI -= wrap;
		itemF -= wrap;

		itemChangeTime = Time.time;
	}

	public void VisitStore()
	{
		int idx = Repeat(itemI, Items.Length);
		var item = Items[idx];
		
		Game.InvokeURL(item.StoreURL);
	}
}
