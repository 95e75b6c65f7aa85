/*
 * Holds a number and writes its formatted text into one placeholder of a DynamicTextSet through a
 * DynamicText handle. Set moves the stored value toward the target, eased over frames unless
 * easing is off, and returns whether the value differed.
 */
using UnityEngine;

internal struct DT_CompletePercent
{
	private float _value;
	public DynamicText Text;

	public DT_CompletePercent(DynamicText text)
	{
		// Starts just below zero, so a first Set of 0 still counts as a change and writes text.
		this._value = -0.0001f;
		this.Text = text;
	}

	public float Value { get { return _value; } }
	public bool IsValid { get { return Text.Set != null; } }

	public bool Set(float completionN, bool ease=true)
	{
		if( _value != completionN )
		{
			_value = !ease ? completionN :
				Easing.PowerEase(_value, completionN, 2f, Time.deltaTime);

			// IsValid checks that a set is attached and Text.IsValid that the id was found, so
			// both must hold before writing.
			if( IsValid && Text.IsValid )
				Text.SetValue(_value < 1f? (_value * 100).ToString("0") + "%" : "Complete");
			return true;
		}
		return false;
	}
}

internal struct DT_Float
{
	private float _value;
	public DynamicText Text;

	public DT_Float(DynamicText text)
	{
		this._value = -0.0001f;
		this.Text = text;
	}

	public float Value { get { return _value; } }
	public bool IsValid { get { return Text.Set != null; } }

	public bool Set(float value, bool fraction=false, float easeRate=1f)
	{
		if( _value != value )
		{
			// An easeRate of 0 snaps straight to the target.
			_value = easeRate == 0f ? value :
				Easing.PowerEase(_value, value, 2f, Time.deltaTime * easeRate);

			if( IsValid && Text.IsValid)
				Text.SetValue(TextExt.StringifyValue(_value, fraction));
			return true;
		}
		return false;
	}
}
