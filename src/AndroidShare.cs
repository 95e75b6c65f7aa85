using UnityEngine;

/// <summary>
/// Native text sharing through an Android send intent and the system chooser.
/// </summary>
public static class AndroidShare
{
	/// <summary>
	/// Returns false when there is no activity to start the chooser from (as off Android), so the
	/// caller can show the text itself.
	/// </summary>
	public static bool ShareText(string subject, string text, string chooserTitle)
	{
		var unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		var activity = unity.GetStatic<AndroidJavaObject>("currentActivity");
		if (activity == null)
		{
			return false;
		}

		var intentClass = new AndroidJavaClass("android.content.Intent");
		var intent = new AndroidJavaObject("android.content.Intent", intentClass.GetStatic<string>("ACTION_SEND"));
		intent.Call<AndroidJavaObject>("setType", "text/plain");
		intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_SUBJECT"), subject);
		intent.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), text);

		var chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intent, chooserTitle);
		activity.Call("startActivity", chooser);
		return true;
	}
}
