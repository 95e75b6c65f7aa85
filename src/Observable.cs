/*
 * Holds a single value that reports reads to the active DependencyWatch and announces writes. Each
 * assignment raises OnChanging with the old value, OnChanged with the new one, then
 * PropertyChanged named Value, which is what a DependencySet subscription listens for. No equality
 * check is made, so assigning the same value still raises all three.
 */
using System;
using UnityEngine;

#pragma warning disable 67
public struct PropertyChangedEventArgs
{
    public readonly string PropertyName;

    public PropertyChangedEventArgs(string propertyName)
    {
        PropertyName = propertyName;
    }
}

public class Observable<T>: INotifyPropertyChanged, IBoxed<T>
{
    public event Action<T> OnChanging;
    public event Action<T> OnChanged;
    public event PropertyChangedEventHandler PropertyChanged;
    
    private T _value;

    public Observable() { }

    public Observable(T value)
    {
        _value = value;
    }
    
    public T Value
    {
        get { DependencyWatch.NotifyDependency(this, "Value"); return _value; }
        set
        {
            if (OnChanging != null) OnChanging(_value);
            _value = value;
            if (OnChanged != null) OnChanged(_value);
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Value"));
        }
    }

    public object BoxedValue { get { return this.Value; } }

    // Hashing / equality

    public bool Equals(T other)
    {
        if (_value == null)
        {
            if (other == null) return true;
        }
        else if (other is IBoxed<T>)
        {
            return _value.Equals(((IBoxed<T>)other).Value);
        }
        else if (other != null)
        {
            return _value.Equals(other);
        }
        return false;
    }

    public static bool operator==(Observable<T> o, T other) { return o.Equals(other); }

    public static bool operator!=(Observable<T> o, T other) { return !o.Equals(other); }

	public static implicit operator T(Observable<T> o) { return o.Value; }

    /// <summary>
    /// The cast to T goes through the implicit operator, which reads Value and so also records a
    /// dependency.
    /// </summary>
    public override bool Equals(object obj) { return obj is Observable<T> && ((Observable<T>)obj == (T)this); } 

    public override int GetHashCode() { return base.GetHashCode(); } 

    /// <summary>
    /// Reads Value, so printing inside a watch records a dependency.
    /// </summary>
    public override string ToString() { return this.Value == null ? "null" : this.Value.ToString(); }
}
#pragma warning restore 67
