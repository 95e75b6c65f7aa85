using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps one page active among the UIPages below it. Pages opened over another are stacked, so
/// SendBack returns to the page that was open before, down to Entry. A manager inside another
/// manager's page is reached through that manager's SendBack.
/// </summary>
public class GUIManager : MonoBehaviour {

	public enum Navigation {
		/// <summary>No navigation yet, or a quiet one: the entry page on waking, RevertToEntry.</summary>
		None,
		Forward,
		Back
	}

	/// <summary>
	/// The page shown on waking and after RevertToEntry, and the one SendBack stops at; none for a
	/// manager whose pages all close, such as tabs and dialogs.
	/// </summary>
	public UIPage Entry;

	/// <summary>
	/// The pages left open under the active one, oldest first.
	/// </summary>
	[NonSerialized]
	private List<UIPage> history = new List<UIPage>();

	public UIPage Active { get; private set; }

	/// <summary>
	/// The page that was active before the last navigation, kept while it animates out.
	/// </summary>
	public UIPage LastActive { get; private set; }

	public Navigation LastNavigation { get; private set; }

	/// <summary>
	/// The nearest manager above this one, or null for the top manager.
	/// </summary>
	public GUIManager ParentManager {
		get {
			for (Transform t = transform.parent; t != null; t = t.parent) {
				GUIManager found = t.GetComponent<GUIManager>();
				if (found != null)
					return found;
			}
			return null;
		}
	}

	public void Awake() {
		if (Entry != null && Active == null)
			Transition(Entry, Navigation.None);
	}

	/// <summary>
	/// The top manager (no ParentManager) is where the device's back key belongs.
	/// </summary>
	public void Update() {
		if (Input.GetKeyDown(KeyCode.Escape) && ParentManager == null)
			SendBack();
	}

	/// <summary>
	/// Opens page over the active one. A page already in the stack is gone back to instead, so the
	/// stack never holds a page twice.
	/// </summary>
	public void NavigateTo(UIPage page) {
		if (page == Active)
			return;
		int index = history.IndexOf(page);
		if (index >= 0)
			history.RemoveRange(index, history.Count - index);
		else if (Active != null)
			history.Add(Active);
		Transition(page, Navigation.Forward);
	}

	/// <summary>
	/// Sends the deepest open page back to the one before it: the managers below this one are asked
	/// first, the last in the hierarchy (drawn on top) first. False when nothing can go back. The top
	/// manager's own pages (the game screen and the pause menu) are left to it: GUIManagerCF toggles
	/// its menu on a back press, and minimises on a quick second one.
	/// </summary>
	public virtual bool SendBack() {
		GUIManager[] managers = GetComponentsInChildren<GUIManager>();
		for (int i = managers.Length - 1; i >= 0; i--) {
			GUIManager sub = managers[i];
			if (sub != this && sub.ParentManager == this && sub.SendBack())
				return true;
		}
		return ParentManager != null && Back();
	}

	/// <summary>
	/// Goes back from page, if it is the active page here.
	/// </summary>
	public bool SendBack(UIPage page) {
		if (page == null || page != Active)
			return false;
		return Back();
	}

	private bool Back() {
		UIPage target;
		if (history.Count > 0) {
			target = history[history.Count - 1];
			history.RemoveAt(history.Count - 1);
		} else if (Active != Entry) {
			target = Entry;
		} else {
			return false;
		}
		Transition(target, Navigation.Back);
		return true;
	}

	/// <summary>
	/// Closes the stack and returns to Entry without a navigation sound (LastNavigation None).
	/// </summary>
	public void RevertToEntry() {
		history.Clear();
		if (Active != Entry)
			Transition(Entry, Navigation.None);
	}

	/// <summary>
	/// Active already names the new page (or null) when the old page's Deactivate runs.
	/// </summary>
	private void Transition(UIPage page, Navigation navigation) {
		UIPage oldPage = Active;
		LastActive = oldPage;
		Active = page;
		LastNavigation = navigation;
		NotifyTransition(oldPage, page);
	}

	public virtual void NotifyTransition(UIPage oldPage, UIPage newPage) {
		if (oldPage != null)
			oldPage.Deactivate();
		if (newPage != null)
			newPage.Activate();
	}
}
