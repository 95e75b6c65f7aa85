/*
 * Enables one option per prop group chosen from a seed and hides the others; group i takes
 * seed/(3i+1) modulo its option count, so seed 10 picks index 2 of three in group 1.
 */
using System;
using UnityEngine;
using Debug = Debug2;
using UnityEngine.UI;

public class StripProps : MonoBehaviour
{
	[Serializable]
	public struct GroupData
	{
		public Transform[] Options;
	}

	public GroupData[] Groups;
	
	public void Initialise(int seed)
	{
		for (int i = 0; i < Groups.Length; i++)
		{
			var group = Groups[i];

			if (group.Options.Length <= 1) continue;

			int idx = seed / (i * 3 + 1) % group.Options.Length;

			for (int j = 0; j < group.Options.Length; j++)
			{
				var option = group.Options[j];
				if (option == null) continue;
					
				option.gameObject.SetActive(j == idx);
			}
		}
	}
}
