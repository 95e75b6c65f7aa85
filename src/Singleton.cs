/*
 * Each construction overwrites Instance, so the newest component wins.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : class
{
    public Singleton()
    {
        Instance = (T)(object)this;
    }
    
    public static T Instance { get; private set; }
}
