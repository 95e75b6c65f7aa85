/*
 * Records which observable properties are read inside a scope and subscribes to them. A
 * DependencyWatch from DependencySet.Watch, disposed at the end of a using block, installs a fresh
 * static list. Property getters call NotifyDependency, which appends each distinct container and
 * property name pair to whichever list is current. On Dispose the pairs go to
 * DependencySet.Update, which hooks PropertyChanged on each container, so the set's OnChanged
 * fires when any read property later changes. Watches nest: each saves the outer list and restores
 * it on Dispose, so they must be disposed in reverse order of creation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// If an object is being watched using a DependencyWatch, then any property getter
/// that uses a DependencyWatch will tell the watch when its value is returned.
public struct DependencyWatch: IDisposable
{
    public struct Dependency
    {
        public INotifyPropertyChanged Container;
        public string                 PropertyName;
    }

    /// <summary>
    /// The list of the innermost active watch, shared by all code; null when no watch is active or
    /// the innermost one has a null set, and then reads are not recorded.
    /// </summary>
    private static List<Dependency> dependencies;

    private List<Dependency> oldDepsList;
    private DependencySet    set;


    public DependencyWatch(DependencySet _set)
    {
        set = _set;
        oldDepsList = dependencies;
        dependencies = (set == null) ? null : new List<Dependency>();
    }

    public List<Dependency> GetDependencies() { return dependencies; }

    public void Dispose()
    {
        if (set != null)
        {
            DependencySet.Update(set, dependencies);
        }
        // Runs even for a null set, so ending a Null() scope lets the enclosing watch resume
        // recording.
        dependencies = oldDepsList;
    }

    
    public static void NotifyDependency(INotifyPropertyChanged container, string name)
    {
        if (dependencies != null)
        {
            // Linear duplicate check: reading the same property twice in one scope yields one
            // entry and therefore one subscription.
            for (int i = 0; i < dependencies.Count; ++i)
            {
                Dependency dep = dependencies[i];
                if (dep.Container == container && dep.PropertyName == name)
                {
                    return;
                }
            }
            dependencies.Add(new Dependency
            {
                Container = container,
                PropertyName = name
            });
        }
    }

    public static DependencyWatch Watch(DependencySet set) 
    {
        if (set == null) Debug.LogError("Allocate a new DependencySet before calling Watch()!");
        return new DependencyWatch(set);
    }

    public static DependencyWatch Null() { return new DependencyWatch(null); }
}

public class DependencySet: IDisposable
{
    public class Dependency: IDisposable
    {
        public DependencySet  Set;
        public INotifyPropertyChanged Container;
        public string                 PropertyName; 

        public Dependency(DependencySet set, DependencyWatch.Dependency dependency)
        {
            Set = set;
            Container = dependency.Container;
            PropertyName = dependency.PropertyName;
            Container.PropertyChanged += OnPropertyChanged;
        }

        public void Dispose()
        {
            Container.PropertyChanged -= OnPropertyChanged;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Containers raise PropertyChanged for every property, so only the recorded name
            // triggers the set.
            if (e.PropertyName == PropertyName)
            {
                Set.NotifyChanged();
            }
        }
    }


    private List<Dependency> dependencies;

    public event Action OnChanged;

    public DependencySet() { }

    public DependencySet(Action onChanged)
    {
        OnChanged += onChanged;
    }

    public static void Update(DependencySet set, List<DependencyWatch.Dependency> watchDeps)
    {
        if (set.dependencies == null) set.dependencies = new List<Dependency>();
        List<Dependency> depsList = set.dependencies;

        // Existing subscriptions are unsubscribed first, so a second Update replaces rather than
        // adds; with null watchDeps the set ends with none, which is how Dispose works.
        for (int j = 0; j < depsList.Count; ++j)
        {
            depsList[j].Dispose();
        }
        depsList.Clear();

        if (watchDeps != null)
        {
            for (int i = 0; i < watchDeps.Count; ++i)
            {
                depsList.Add(new Dependency(set, watchDeps[i]));
            }
        }
    }

    private void NotifyChanged()
    {
        if (OnChanged != null) OnChanged();
    }

    public void Dispose()
    {
        DependencySet.Update(this, null);
    }

    public override string ToString() 
    {
        return (dependencies == null ? 0 : dependencies.Count) + " dependencies";
    }
    
    public DependencyWatch Watch() { return new DependencyWatch(this); }
}
