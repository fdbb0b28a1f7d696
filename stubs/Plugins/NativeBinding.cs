// Stands in for the game's own native plug-in (iOS/Android): local notifications and their badge,
// opening URLs, and the offer wall. There is no device here, so each call is recorded and printed.
using System;
using System.Collections.Generic;

public static class NativeBinding
{
	public static List<string> Calls = new List<string>();

	static void Record(string call)
	{
		Calls.Add(call);
		Console.WriteLine("Native: " + call);
	}

	public static void clearLocacleNotificationNum()
	{
		Record("clearLocacleNotificationNum");
	}

	public static void openUrl(string url)
	{
		Record("openUrl " + url);
	}

	public static void tjInit(string appId, string secretKey)
	{
		Record("tjInit " + appId);
	}

	public static void tjShowOffers(string userId)
	{
		Record("tjShowOffers " + userId);
	}

	/// <summary>
	/// Replaces all scheduled local notifications: texts[i] fires secondsFromNow[i] seconds from now.
	/// </summary>
	public static void scheduleLocalNotifications(int[] secondsFromNow, string[] texts)
	{
		string[] items = new string[texts.Length];
		for (int i = 0; i < texts.Length; i++)
			items[i] = secondsFromNow[i] + "s " + texts[i];
		Record("scheduleLocalNotifications " + string.Join("; ", items));
	}
}
