/*
 * Pays castle-stage income in attacks spaced AttackInterval apart and shifted by a random phase.
 * Each step counts how many attack boundaries lie between its old and new time and pays that many
 * attacks at once, with an income popup at the castle.
 */
using UnityEngine;

public class SchedCastle : ScheduleManager
{
    private float attackPhase = -1;

    public SCastle Stage { get { return base.Stage as SCastle; } }

    /// <summary>
    /// This is one attack's income spread over the attack interval.
    /// </summary>
    public override float EstimateIncomePerSecond()
    {
        return Stage.GetIncomePerAttack().Amount / Stage.AttackInterval;
    }

    public override void SimUpdate(ref SimTime dt)
    {
        var game = Game.Instance;

        var castle = Stage.Castle;

        // -1 marks an unset phase. The first update picks one in the range 0 to AttackInterval,
        // which shifts every attack time by that amount.
        if (attackPhase == -1)
            attackPhase = Random.Range(0, Stage.AttackInterval);

        // Attacks are numbered floor((time - phase) / interval). With interval 5 and phase 2, time
        // 6 gives 0 and time 13 gives 2, so a step from 6 to 13 pays two attacks.
        var attackPrev = Mathf.FloorToInt((float)(dt.OldTime - attackPhase) / Stage.AttackInterval);
        var attackCurr = Mathf.FloorToInt((float)(dt.NewTime - attackPhase) / Stage.AttackInterval);

        if (attackCurr > attackPrev)
        {
            var inc = Stage.GetIncomePerAttack() * game.Technology.State.StandardIncomeFactor;

            dt.Deliver(inc * (attackCurr - attackPrev), Game.Instance);

            if (castle != null && castle.isActiveAndEnabled && IncomePrefab != null)
            {
                var pos = castle.IncomePivot.TransformPoint(0, 0.1f, 0.05f);

                IncomePrefab.Create(transform, pos, inc);
            }
        }

        base.SimUpdate(ref dt);
    }
}
