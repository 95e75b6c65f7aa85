using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// A stateful button that can be deactivated or disabled during certain conditions.
/// The hierarchy of states act as this rule:
///		Unavailable > Unaffordable > Affordable
/// That is, if a UI element is Unavailable, no other state conditions matter.
/// If an element is unaffordable, place availability as irrelevant.
/// Else, default to Affordable.
/// </summary>
[ExecuteInEditMode]
public class UIButton : MonoBehaviour
{
	/// <summary>
	/// Data regarding which button states a particular element inhibits.
	/// </summary>
	[Serializable]
	public class ItemStates
	{
		//==========[ INSPECTOR VARIABLES ]==========
		/// <summary>
		/// The graphic element this state applies to.
		/// </summary>
		public Graphic Target;
		/// <summary>
		/// Bit 0 applies the sprite (Target must then be an Image) and bit 1 applies the colour.
		/// </summary>
		[SerializeField, HideInInspector] public byte state = 0;

		/// <summary>
		/// How a button being affordable is displayed to the user.
		/// </summary>
		public ButtonState Affordable = ButtonState.Default;

		/// <summary>
		/// How a button being unaffordable is displayed to the user.
		/// </summary>
		public ButtonState Unaffordable = ButtonState.Default;
		
		/// <summary>
		/// How a button being unavailable is displayed to the user.
		/// </summary>
		public ButtonState Unavailable = ButtonState.Default;

		//==========[ STRUCTURES ]==========
		/// <summary>
		/// Describes a particular button state.
		/// </summary>
		[Serializable]
		public struct ButtonState
		{
			//==========[ GLOBALS ]==========
			public static readonly ButtonState Default = new ButtonState(Color.clear, null);

			//==========[ INSPECTOR VARIABLES ]==========
			/// <summary>
			/// The colour of the graphic.
			/// </summary>
			public Color Color;

			/// <summary>
			/// The sprite of the graphic (if applicable).
			/// </summary>
			public Sprite Sprite;

			//==========
			/// <summary>
			/// Creates a new button state description.
			/// </summary>
			/// <param name="color">The colour of the target.</param>
			/// <param name="sprite">The sprite of the target.</param>
			public ButtonState(Color color, Sprite sprite)
			{
				this.Color = color;
				this.Sprite = sprite;
			}
		}
	}

	//==========[ INSPECTOR VARIABLES ]==========
	/// <summary>
	/// The targets of the UI element, and their assigned states.
	/// </summary>
	public ItemStates[] Items;

	/// <summary>
	/// The source button element, and how much state changes actually affect the button.
	/// </summary>
	public Button Button;

	/// <summary>
	/// Whether or not a button should disable the GameObject or not when it is unavailable.
	/// </summary>
	public bool DisableGO = false;

	//==========[ VARIABLES ]==========
	[NonSerialized] public bool Available = true;
	/// <summary>
	/// Only recorded here; changing these fields does not redraw until SetState is called.
	/// </summary>
	[NonSerialized] public bool Affordable = true;

	//==========[ PROPERTIES ]==========
	/// <summary>
	/// Whether the Button should be interacting or not (if it exists).
	/// </summary>
	public bool interactable
	{
		get { return this.Button == null || this.Button.interactable; }
		set { if (this.Button != null) this.Button.interactable = value; }
	}

	//==========[ METHODS ]==========
	/// <summary>
	/// Sets the state of the Button beyond its internal "interactable" control.
	/// </summary>
	/// <param name="available">Whether the button is at all available to the user.</param>
	/// <param name="affordable">Whether the button is affordable to the user.</param>
	public void SetState(bool available, bool affordable)
	{
		// Registering the state.
		this.Available = available;
		this.Affordable = affordable;
		// Becomes true if any item remains visible, and controls the GameObject when DisableGO is
		// set.
		bool anyVisible = false;

		// Iterating each item.
		for (int i = 0; i < Items.Length; i++)
		{
			// Setting items.
			ItemStates item = Items[i];

			// Determining the desired state.
			ItemStates.ButtonState state = available ? (!affordable ? item.Unaffordable : item.Affordable) : item.Unavailable;

			// Applying changes.
			bool visible = true;
			// An item with no bits set is always enabled and left unchanged.
			if ((item.state & (1 << 0)) != 0)
			{
				((Image)item.Target).sprite = state.Sprite;
				visible &= state.Sprite != null;
			}
			if ((item.state & (1 << 1)) != 0)
			{
				item.Target.color = state.Color;
				// A state whose colour is exactly Color.clear hides the graphic, which is the
				// Default.
				visible &= state.Color != Color.clear;
			}

			// Disabling if the graphic is invisible.
			item.Target.enabled = visible;
			anyVisible |= visible;
		}

		// Disabling the gameObject if desired.
		if (this.DisableGO)
		{
			// With no items the object is always deactivated here.
			this.gameObject.SetActive(anyVisible);
		}
	}
}
