/*
 * Holds one stage's ordered tower types and gives each a global id equal to BaseIndex plus its
 * position. PullTowers refills the list from child objects and renumbers them, while GetFirst and
 * GetNext drive merge progression.
 */
using System;
using UnityEngine;

public class TowerTypes : MonoBehaviour
{
    public TowerType[] Towers;
    public int BaseIndex;

    [ContextMenu("Pull Towers")]
    public void PullTowers()
    {
        Towers = GetComponentsInChildren<TowerType>();
        UpdateIds();
    }

    [ContextMenu("Update IDs")]
    public void UpdateIds()
    {
        for (int i = 0; i < Towers.Length; i++)
            Towers[i].TowerId = BaseIndex + i;
    }

    public TowerType GetFirst()
    {
        return Towers[0];
    }

    public TowerType GetNext(TowerType type)
    {
        // A type missing from the list gives -1 and so yields Towers[0]; the last type yields
        // null.
        var ind = Array.IndexOf(Towers, type);
        if (ind < Towers.Length - 1)
        {
            return Towers[ind + 1];
        }

        return null;
    }
    
    public int GetId_Local(TowerType type)
    {
        return type.TowerId - BaseIndex;
    }

    /// <summary>
    /// With BaseIndex 10 and 5 towers, only ids 10 to 14 are accepted; anything else gives -1.
    /// </summary>
    public int GetId(TowerType type)
    {
        var towerId = type.TowerId;
        if (towerId < BaseIndex)
            return -1;
        if (towerId >= BaseIndex + Towers.Length)
            return -1;

        return type.TowerId;
    }
}
