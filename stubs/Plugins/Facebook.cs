// Stands in for the Facebook plug-in (native iOS/Android binding and its event manager).
// Sign-in is local: login signs in the machine's user as the user's approval would; requests are
// answered from that user (no friends) in the JSON shape of the Graph API, and posts are recorded.
using System;
using System.Collections.Generic;

public static class FacebookBinding
{
	public static List<string> Calls = new List<string>();

	static bool loggedIn;

	static void Record(string call)
	{
		Calls.Add(call);
		Console.WriteLine("Facebook: " + call);
	}

	public static void init(string appId)
	{
		Record("init " + appId);
	}

	public static bool isLoggedIn()
	{
		return loggedIn;
	}

	public static void login()
	{
		Record("login");
		loggedIn = true;
		FacebookManager.RaiseLoginSucess();
	}

	public static void logout()
	{
		Record("logout");
		loggedIn = false;
	}

	public static void getMe()
	{
		Record("getMe");
		if (!loggedIn)
		{
			FacebookManager.RaiseGetMeFailed("not logged in");
			return;
		}
		FacebookManager.RaiseGetMeSucess("{\"id\":\"" + Environment.UserName + "\",\"name\":\"" + Environment.UserName + "\"}");
	}

	public static void getFriends()
	{
		Record("getFriends");
		if (!loggedIn)
		{
			FacebookManager.RaiseGetFriendsFailed("not logged in");
			return;
		}
		FacebookManager.RaiseGetFriendsSucess("{\"data\":[]}");
	}

	public static void postMessageWithLink(string message, string link, string picture, string name, string caption, string description)
	{
		Record("postMessageWithLink " + message + " | " + link + " | " + picture + " | " + name + " | " + caption + " | " + description);
	}
}

public static class FacebookManager
{
	public static event Action onLoginSucess;
	public static event Action<string> onLoginFailed;
	public static event Action<string> onGetMeSucess;
	public static event Action<string> onGetMeFailed;
	public static event Action<string> onGetFriendsSucess;
	public static event Action<string> onGetFriendsFailed;

	internal static void RaiseLoginSucess() { onLoginSucess?.Invoke(); }
	internal static void RaiseGetMeSucess(string result) { onGetMeSucess?.Invoke(result); }
	internal static void RaiseGetMeFailed(string error) { onGetMeFailed?.Invoke(error); }
	internal static void RaiseGetFriendsSucess(string result) { onGetFriendsSucess?.Invoke(result); }
	internal static void RaiseGetFriendsFailed(string error) { onGetFriendsFailed?.Invoke(error); }
}
