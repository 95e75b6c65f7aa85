using System;
using UnityEngine;


public static class GizmosExt
{
	/// <summary>
	/// Sets Gizmos.color for the length of a using block and puts the previous colour back on
	/// Dispose.
	/// </summary>
	public class GizmosColor : IDisposable
	{
		private readonly Color previous;

		public GizmosColor(Color color)
		{
			previous = Gizmos.color;
			Gizmos.color = color;
		}

		public void Dispose()
		{
			Gizmos.color = previous;
		}
	}
}
