using UnityEngine;
using Debug = Game.Debug;

/// <summary>
/// Behaves exactly like ETavTable.
/// </summary>
public class ETavBar : ETavTable
{
}
