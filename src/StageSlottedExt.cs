/*
 * Extension helpers that forward slot queries to a slotted stage and return null for any other
 * stage type.
 */
using Debug = Debug2;
using UnityEngine;

public static class StageSlottedExt
{
	public static ESlot TryGetSlotRandomAvailable(this Stage stage)
	{
		return !(stage is SSlotted) ? null : ((SSlotted)stage).GetSlotRandomAvailable();
	}

	public static ESlot TryGetSlotForEntity(this Stage stage, Entity entity)
	{
		return !(stage is SSlotted) ? null : ((SSlotted)stage).GetSlotForEntity(entity);
	}
}
