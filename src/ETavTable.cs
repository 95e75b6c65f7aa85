/*
 * A table that sometimes shows a gem with a 1-in-GemChance roll: once on Initialise, and again
 * each time the table's time moves into a new 60-second tick. Tapping a visible gem hides it and
 * delivers one premium currency.
 */
using UnityEngine;

public class ETavTable : ETavGenerator
{
    public const int GemChance = 20;

    public ETavStool[] Stools;
    public Transform GemPivot;

    private float oldTime;

    public ETavTable()
    {
        EnableTapInteract();
    }

    public override void Initialise(EntityContainer container)
    {
        base.Initialise(container);
        if(GemPivot != null)
        {
            GemPivot.gameObject.SetActive(Random.Range(0, GemChance) == 0);
        }
    }

    public void Update()
    {
        // Silence all table activities if building not present.
        if (Container == null) { return; }

        if(GemPivot != null)
        {
            // Offset taken from the instance ID, so different tables tend to reroll at different
            // moments.
            float randomInterval = GetInstanceID() / 567.5f % 10f;
            float t = time + randomInterval;
            int tickId = Mathf.FloorToInt(t / 60);

            // Rerolls only when the tick changes. For example, t going from 59.9 to 60.1 gives
            // tick 1 against 0.
            if(tickId != Mathf.FloorToInt(oldTime / 60))
            {
                GemPivot.gameObject.SetActive(Random.Range(0, GemChance) == 0);
            }

            oldTime = t;
        }
    }

    public override bool NotifyTapped(Ray ray)
    {
        if (GemPivot != null && GemPivot.gameObject.activeSelf)
        {
            GemPivot.gameObject.SetActive(false);
            Game.Deliver(new Game.ResourceDelivery(new ResourceSet(Currency.Premium, 1), 1f).SetSource(GemPivot), true);

            return true;
        }

        return base.NotifyTapped(ray);
    }
}
