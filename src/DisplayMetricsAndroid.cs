using UnityEngine;

/// <summary>
/// Screen density factor from Android's display metrics, read once through the Java bridge.
/// </summary>
public static class DisplayMetricsAndroid
{
	private static float density;

	/// <summary>
	/// Falls back to 1 when the bridge gives no value, as it does off Android.
	/// </summary>
	public static float Density
	{
		get
		{
			if (density <= 0f)
			{
				density = ReadDensity();
			}
			return density;
		}
	}

	private static float ReadDensity()
	{
		var resources = new AndroidJavaClass("android.content.res.Resources");
		var system = resources.CallStatic<AndroidJavaObject>("getSystem");
		var metrics = system != null ? system.Call<AndroidJavaObject>("getDisplayMetrics") : null;
		float value = metrics != null ? metrics.Get<float>("density") : 0f;
		return value > 0f ? value : 1f;
	}
}
