/*
 * Holds a charge value and draws a random point in a run where the run ends.
 */
using System;
using UnityEngine;

public class Quest : MonoBehaviour
{
	[NonSerialized]
	public float Charge;
	
	public RunOutcome BeginRun()
	{
		Charge = 0f;
		// Unity's integer Random.Range excludes the maximum, so EndRound is 1 or 2 and EndBattle
		// is 0 or 1.
		return new RunOutcome{
			EndRound = UnityEngine.Random.Range(1, 3),
			EndBattle = UnityEngine.Random.Range(0, 2),
		};
	}
	
	public struct RunOutcome
	{
		public bool IsRun(int roundId, int entityId)
		{
			return roundId == EndRound && entityId == EndBattle;
		}
		
		public bool IsPassed(int roundId, int entityId)
		{
			// True at or after the end point: with EndRound 2 and EndBattle 1, round 2 battle 0
			// gives false and round 3 gives true.
			return (roundId > EndRound) || (roundId == EndRound && entityId >= EndBattle);
		}
		
		public int EndRound;
		public int EndBattle;
	}
	
	public bool HasCharge { get { return Charge >= 1f; } }
	
	[ContextMenu("Charge Full")]
	public void ChargeFull()
	{
		Charge = 1f;
	}
	
	public float GetDisplayCharge()
	{
		return Charge;
	}
	
	public void DeliverCharge(float amount)
	{
		Charge += amount;
	}
	
	public static void Serialize(Serializer serializer, Quest quest)
	{
		// Charge is stored on a 0..255 scale: 0.5 becomes 128 and reads back as about 0.502, and
		// values above 1 save as 1.
		int charge = quest != null ? Mathf.Clamp(Mathf.RoundToInt(quest.Charge * byte.MaxValue), 0, byte.MaxValue) : 0;
		if(serializer.Serialize(ref charge) && quest != null)
		{
			quest.Charge = charge / (float)byte.MaxValue;
		}
	}
}
