/*
 * Holds a single reference to an IncomeDisplay and has no behavior.
 */
using UnityEngine;

public class IncomeSource {
	public IncomeDisplay DisplayInstance;
}
