/*
 * Keeps the tavern scene's visuals in step with game state. Initialise numbers the stools and
 * hides every table and stool. Each Update sets the keg materials from the bar level and the
 * shield materials from the prestige count, then syncs which tables and stools are active. Tables
 * and stools only show after at least one prestige, in numbers set by the tavern technology.
 * Patron objects are pooled through RequirePatron and ReturnPatron.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Represents world interactions of the tavern.
/// </summary>
public class STavern : Stage
{
    public IncomeDisplay IncomePrefab;

    public Material[] ShieldMaterials;

    public Transform[] ShieldExtras;
    Transform[] shieldExtraInstances;

    public MeshRenderer[] Kegs;
    public Material[] KegMaterials;

    public EShield[] Shields;
    
    public ETavBar Bar;
    public ETavTable[] Tables;

    public Patron[] PatronPrefabs;

    private List<Patron> patronPool = new List<Patron>();
    private int patronGenC;

    /// <summary>
    /// Reuses the oldest pooled patron. Otherwise it instantiates a new one, cycling through
    /// PatronPrefabs in turn; patronGenC counts only new instantiations.
    /// </summary>
    public Patron RequirePatron()
    {
        Patron result = null;

        if(patronPool.Count > 0)
        {
            result = patronPool[0];
            patronPool.RemoveAt(0);
        }

        if(result == null)
        {
            Patron prefab = PatronPrefabs[patronGenC % PatronPrefabs.Length];
            result = UnityExt.Instantiate(prefab, transform, true, true);

            ++patronGenC;
        }

        return result;
    }

    public void ReturnPatron(Patron patron)
    {
        patron.transform.SetParent(transform, false);
        patronPool.Add(patron);
    }

    public WTavern TavernWorld { get { return (WTavern)World; } }

    public override void Initialise(World world)
    {
        base.Initialise(world);

        // Table initialisation
        int stoolC = 0;
        for(int i = 0; i < Tables.Length; i++)
        {
            ETavTable table = Tables[i];
            table.gameObject.SetActive(false);

            for(int k = 0; k < table.Stools.Length; k++)
            {
                // Stool IDs run across all tables. Tables with 2 and 3 stools get IDs 0–1 and 2–4,
                // the same order UpdateVisibility counts in.
                table.Stools[k].StoolId = stoolC++;
                table.Stools[k].gameObject.SetActive(false);
            }
        }

        UpdateVisibility();
    }

    public void Update()
    {
        UIGame gameUI = Game.GameUI;
        UITavern tavernUI = gameUI.TavernUI;

        {
            if (shieldExtraInstances == null)
            {
                shieldExtraInstances = new Transform[Kegs.Length];
            }

            for (int i = 0; i < Kegs.Length; i++)
            {
                // Spreads bar levels over the kegs in turn. With 4 kegs and Bar 5, keg 0 gets
                // (5+3)/4=2 and kegs 1–3 get 1. The clamp keeps the index inside KegMaterials.
                int shieldLevel = (Game.Tavern.Technology.Bar - i + Kegs.Length - 1) / Kegs.Length;
                shieldLevel = Mathf.Clamp(shieldLevel, 0, KegMaterials.Length - 1);

                // Acts only on a change, so the extra objects are not destroyed and rebuilt every
                // frame.
                if (Kegs[i].sharedMaterial != KegMaterials[shieldLevel])
                {
                    Kegs[i].sharedMaterial = KegMaterials[shieldLevel];

                    Transform prefab = ShieldExtras[shieldLevel];
                    if(shieldExtraInstances[i] != null)
                    {
                        Destroy(shieldExtraInstances[i].gameObject);
                    }

                    shieldExtraInstances[i] = (prefab != null ? UnityExt.Instantiate(prefab, Kegs[i].transform, true, true) : null);
                }
            }
        }

        for(int i = 0; i < Shields.Length; i++)
        {
            // With 3 shields and PrestigeCount 4, shield 0 is at level 1 and shields 1–2 are at
            // level 0. With PrestigeCount 0, every shield gets −1 and is hidden.
            int shieldLevel = (Game.Stats.PrestigeCount - i + Shields.Length - 1) / Shields.Length - 1;
            Shields[i].gameObject.SetActive(shieldLevel >= 0);

            if (shieldLevel >= 0)
            {
                Shields[i].SharedMaterial = ShieldMaterials[Mathf.Clamp(shieldLevel, 0, ShieldMaterials.Length - 1)];
            }
        }

        UpdateVisibility(true);
    } 

    public void UpdateVisibility(bool animate = false)
    {
        WTavern tv = World as WTavern;

        if(tv != null)
        {
            bool isPrestiged = (Game.Stats.PrestigeCount >= 1);
            Bar.SetLevelVisuals(isPrestiged ? tv.Technology.Bar : 0);

            int stoolC = 0;
            for (int i = 0; i < Tables.Length; i++)
            {
                ETavTable table = Tables[i];
                // Unlocks tables and stools in order, lowest index first, up to the technology
                // counts.
                SetActive(Tables[i], isPrestiged && i < tv.Technology.Tables, animate);

                for (int k = 0; k < table.Stools.Length; k++)
                {
                    SetActive(table.Stools[k], isPrestiged && stoolC < tv.Technology.Stools, animate);
                    ++stoolC;
                }
            }
        }
    }

    void SetActive(ETavGenerator item, bool active, bool animate = false)
    {
        // Does nothing when the state already matches. Update calls this every frame, so
        // NotifyActivation fires only on a real change.
        if(item.gameObject.activeSelf == active) { return; }

        if(animate)
        {
            item.NotifyActivation();
        }

        item.gameObject.SetActive(active);

        if (active)
        {
            item.EnableSimUpdate();
        }
        else
        {
            item.DisableSimUpdate();
        }
    }
}
