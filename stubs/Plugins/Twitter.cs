// Stands in for the Twitter plug-in (native iOS/Android binding and its event manager).
// Sign-in is local: login signs in the machine's user as the user's approval would; requests are
// answered from that user (no friends) in the XML shape of the REST API, and posts are recorded.
// A request returns its key first and is answered a moment later (as the native side does), so
// the caller can file the key before the answer comes.
using System;
using System.Collections.Generic;
using System.Security;
using System.Threading.Tasks;

public static class TwitterBinding
{
	public static List<string> Calls = new List<string>();

	static bool loggedIn;
	static int lastKey;

	static void Record(string call)
	{
		lock (Calls)
		{
			Calls.Add(call);
		}
		Console.WriteLine("Twitter: " + call);
	}

	static string Answer(bool sucess, string result)
	{
		string key = (++lastKey).ToString();
		Task.Delay(100).ContinueWith(t => TwitterManager.RaiseRequest(sucess, key, result));
		return key;
	}

	public static void init(string consumerKey, string consumerSecret)
	{
		Record("init " + consumerKey);
	}

	public static bool isLoggedIn()
	{
		return loggedIn;
	}

	public static string getUserID()
	{
		return loggedIn ? Environment.UserName : string.Empty;
	}

	public static string getUsername()
	{
		return loggedIn ? Environment.UserName : string.Empty;
	}

	public static void login()
	{
		Record("login");
		loggedIn = true;
		TwitterManager.RaiseLoginSucess(getUserID() + "|||" + getUsername());
	}

	public static void logout()
	{
		Record("logout");
		loggedIn = false;
	}

	/// <summary>
	/// The local user follows no one: an empty id list.
	/// </summary>
	public static string getFriendIds()
	{
		Record("getFriendIds");
		if (!loggedIn)
			return Answer(false, "not logged in");
		return Answer(true, "<ids></ids>");
	}

	/// <summary>
	/// Only the local user is known.
	/// </summary>
	public static string getUserInfo(string userID)
	{
		Record("getUserInfo " + userID);
		if (!loggedIn || userID != getUserID())
			return Answer(false, "user not found: " + userID);
		return Answer(true, "<user><id>" + SecurityElement.Escape(userID) + "</id><screen_name>" + SecurityElement.Escape(getUsername()) + "</screen_name></user>");
	}

	public static void publishStream(string status)
	{
		Record("publishStream " + status);
	}
}

public static class TwitterManager
{
	public static event Action<string> onLoginSucess;
	public static event Action<string> onLoginFailed;
	public static event Action<string, string> onRequestSucess;
	public static event Action<string, string> onRequestFailed;

	internal static void RaiseLoginSucess(string result) { onLoginSucess?.Invoke(result); }

	internal static void RaiseRequest(bool sucess, string key, string result)
	{
		if (sucess)
			onRequestSucess?.Invoke(key, result);
		else
			onRequestFailed?.Invoke(key, result);
	}
}
