/*
 * Declares a minimal PropertyChanged event contract and a base class for properties backed by
 * fields. GetProperty records a read with the active DependencyWatch, and SetProperty stores a
 * value and raises PropertyChanged only when ChangeProperty reports a difference.
 */
using System;
using UnityEngine;

// Forwarded WPF observable property interface
public delegate void PropertyChangedEventHandler(object sender, PropertyChangedEventArgs e);

public interface INotifyPropertyChanged
{
    event PropertyChangedEventHandler PropertyChanged;
}


// Convenience base class / property model

public class PropertyModel: INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;


    protected T GetProperty<T>(string name, ref T variable) {
        DependencyWatch.NotifyDependency(this, name);
        return variable;
    }

    protected void SetProperty<T>(string name, ref T variable, T value) {
        if (ChangeProperty(ref variable, value)) NotifyPropertyChanged(name);
    }

    protected void NotifyPropertyChanged(string name) {
        if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// Two nulls count as equal; otherwise Equals on the old value decides, and only a real change
    /// assigns and returns true.
    /// </summary>
    public bool ChangeProperty<T>(ref T variable, T value)
    {
        if (variable == null)
        {
            if (value == null) return false;
        }
        else if (variable.Equals(value))
        {
            return false;
        }
        variable = value;
        return true;
    }
}
