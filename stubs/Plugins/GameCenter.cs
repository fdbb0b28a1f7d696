// Stands in for the Game Center plug-in (native iOS binding and its event manager).
// The API is reported unavailable, as on a device without Game Center, so the login screen offers
// the other accounts; if asked anyway, authentication signs in the machine's user, who has no friends.
using System;
using System.Collections.Generic;

public static class GameCenterBinding
{
	public static List<string> Calls = new List<string>();

	static void Record(string call)
	{
		Calls.Add(call);
		Console.WriteLine("GameCenter: " + call);
	}

	public static bool isGameCenterAPIAvailable()
	{
		return false;
	}

	public static void authenticateLocalPlayer()
	{
		Record("authenticateLocalPlayer");
		GameCenterManager.RaiseAuthenticateSucess(Environment.UserName, Environment.UserName);
	}

	public static void retrieveFriends()
	{
		Record("retrieveFriends");
		GameCenterManager.RaiseRetrieveFriendsSucess(new string[0]);
	}

	/// <summary>
	/// Answers the aliases of the asked players that are known here: only the local player.
	/// </summary>
	public static void getFriendDatas(string[] playerIDs)
	{
		Record("getFriendDatas " + string.Join(",", playerIDs));
		Dictionary<string, string> datas = new Dictionary<string, string>();
		foreach (string id in playerIDs)
		{
			if (id == Environment.UserName)
				datas[id] = Environment.UserName;
		}
		GameCenterManager.RaiseGetFriendDatasSucess(datas);
	}
}

public static class GameCenterManager
{
	public static event Action<string, string> onAuthenticateSucess;
	public static event Action<string> onAuthenticateFailed;
	public static event Action<string[]> onRetrieveFriendsSucess;
	public static event Action<string> onRetrieveFriendsFailed;
	public static event Action<Dictionary<string, string>> onGetFriendDatasSucess;
	public static event Action<string> onGetFriendDatasFailed;

	internal static void RaiseAuthenticateSucess(string playerID, string alias) { onAuthenticateSucess?.Invoke(playerID, alias); }
	internal static void RaiseRetrieveFriendsSucess(string[] friendIds) { onRetrieveFriendsSucess?.Invoke(friendIds); }
	internal static void RaiseGetFriendDatasSucess(Dictionary<string, string> friendDatas) { onGetFriendDatasSucess?.Invoke(friendDatas); }
}
