/*
 * A stool that turns simulated time into prestige income through the tavern world's per-stool
 * income schedule. Each sim step maps the old and new times to income ids. It keeps a patron
 * seated during the final 30 seconds before the next income time and fills the progress slider
 * across the current interval. It also spawns one income object whose amount scales with the
 * number of ids crossed.
 */
using System;
using UnityEngine;
using Debug = Debug2;
using Random = UnityEngine.Random;

public class ETavStool : ETavGenerator
{
	public const float Interval = 60f;
	
    public Patron Patron;

	public int StoolId;

	

	public int GetIncomeId(double time)
	{
		return TavernWorld.Stool_GetIncomeId(StoolId, time);
	}

	public double GetIncomeTime(int iid)
	{
		return TavernWorld.Stool_GetIncomeTime(StoolId, iid);
	}

	public override void SimUpdate(ref SimTime dt)
	{
		if (isActiveAndEnabled)
		{
			double timeFrom = dt.OldTime;
			double timeTo = dt.NewTime;

			int iidFrom = TavernWorld.Stool_GetIncomeId(StoolId, timeFrom);
			int iidTo = TavernWorld.Stool_GetIncomeId(StoolId, timeTo);

			double timeStart = TavernWorld.Stool_GetIncomeTime(StoolId, iidTo);
			double timeEnd = TavernWorld.Stool_GetIncomeTime(StoolId, iidTo + 1);

			

			bool needsPatron = timeEnd - timeTo < 30.0;

			if ((Patron != null) != needsPatron)
			{
				var tavern = TavernStage;

				if (needsPatron)
				{
					Patron = tavern.RequirePatron();
					Patron.Bind(this);
				}
				else
				{
					Patron.Bind(null);
					tavern.ReturnPatron(Patron);
					Patron = null;
				}
			}

			if (SLD_Progress != null)
			{
				SLD_Progress.value = Mathf.InverseLerp((float)timeStart, (float)timeEnd, (float)timeTo);
			}

			if (iidTo > iidFrom)
			{
				var tavern = TavernStage;
				
				// Crossing two income ids in one step, say from id 4 to 6, yields twice the soul
				// worth factor.
				float soulCount = Game.Instance.Tavern.GetSoulWorthFactor() * (iidTo - iidFrom);

				var spendItem = new ResourceSet(Currency.Prestige, soulCount);

				tavern.IncomePrefab.Create(tavern.transform, transform.position, spendItem);
			}
		}

		base.SimUpdate(ref dt);
	}
}
