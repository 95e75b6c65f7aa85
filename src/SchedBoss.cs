/*
 * Pays income for each registered attacking tower on a per-lane shot timer and starts a shoot
 * animation just before each shot. Time steps longer than three seconds skip the shot timers. They
 * pay income per second for the whole step and reset every lane's timer so shots are rescheduled
 * afterwards.
 */
using UnityEngine;

public class SchedBoss : ScheduleManager
{
    public override void SimUpdate(ref SimTime dt)
    {
        base.SimUpdate(ref dt);

        var game = Game.Instance;

        for (var i = 0; i < towers.Count; i++)
        {
            var lane = towers[i];

            // A long step is paid as IncomePerSecond times its length, so a 10 second step pays
            // ten seconds of income and no individual shots are run.
            if (dt.DT > 3.0)
            {
                // Give player his income if not JIT sim
                var type = lane.Tower.Type;

                if (lane.Tower.IsAttacking)
                    dt.Deliver(type.IncomePerSecond * (float)dt.DT * game.Technology.State.StandardIncomeFactor, game);

                // Reset
                lane.NextShootTime = -1;
            }
            else
            {
                var tower = lane.Tower;
                if (!tower.IsAttacking)
                    continue;

                // A NextShootTime of -1 means no shot is scheduled. Once dtime reaches a scheduled
                // time, one shot's income is paid and the timer is cleared.
                if (lane.NextShootTime >= 0 && dtime >= lane.NextShootTime)
                {
                    // Give player his income
                    var inc = tower.Type.IncomePerShot * game.Technology.State.StandardIncomeFactor;

                    // Deliver
                    dt.Deliver(inc, game);

                    // Reset
                    lane.NextShootTime = -1;

                    // Show Income
                    if (tower.isActiveAndEnabled && IncomePrefab != null)
                        IncomePrefab.Create(tower.transform, tower.GetIncomePosition(), inc);
                }

                // The next shot lands one ShootInterval ahead, moved by up to half a second either
                // way. For example, an interval of 2 at dtime 10 gives a time between 11.5 and
                // 12.5.
                if (lane.NextShootTime == -1)
                    lane.NextShootTime = dtime + tower.Type.ShootInterval + Random.Range(-0.5f, 0.5f);

                if (tower.isActiveAndEnabled && tower.Animator.isActiveAndEnabled)
                {
                    var anim = tower.Animator;

                    // Animator layer 1 starts "Shoot" in the window from 0.7 to 0.4 seconds before
                    // the shot, and only if that state isn't already playing, so the animation
                    // leads the income payout.
                    if (!anim.GetCurrentAnimatorStateInfo(1).IsName("Shoot") &&
                        dtime >= lane.NextShootTime - 0.7f && dtime < lane.NextShootTime - 0.4f)
                            anim.Play("Shoot", 1);
                }
            }
        }
    }
}
