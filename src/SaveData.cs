using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// Settings of this device, one PlayerPrefs key each, so they survive a restart. Every setter
/// saves at once; Bgm and Sfx also mute or unmute the audio sources.
/// </summary>
public class SaveData
{
	public static SaveData saveData = new SaveData();

	private bool bgm;
	private bool sfx;
	private int notification;
	private bool showBuildingLv;
	private string lastServer;
	private string hotSaleKey;
	private bool rateShown;
	private Dictionary<int, List<string>> userEvent = new Dictionary<int, List<string>>();

	public SaveData()
	{
		bgm = PlayerPrefs.GetString("Bgm", "1") == "1";
		sfx = PlayerPrefs.GetString("Sfx", "1") == "1";
		// 0 Off, 1 On, 2 Daytime (see OptionUI).
		notification = int.Parse(PlayerPrefs.GetString("Notification", "1"));
		showBuildingLv = PlayerPrefs.GetString("ShowBuildingLv", "0") == "1";
		lastServer = PlayerPrefs.GetString("LastServer", string.Empty);
		hotSaleKey = PlayerPrefs.GetString("HotSaleKey", string.Empty);
		rateShown = PlayerPrefs.GetString("RateShown", "0") == "1";
		string json = PlayerPrefs.GetString("UserEvent", string.Empty);
		if (json != string.Empty)
		{
			// JSON object keys are strings, so the event IDs are stored as text.
			foreach (KeyValuePair<string, List<string>> pair in JsonMapper.ToObject<Dictionary<string, List<string>>>(json))
			{
				userEvent[int.Parse(pair.Key)] = pair.Value;
			}
		}
	}

	private static void Save(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
		PlayerPrefs.Save();
	}

	public bool Bgm
	{
		get { return bgm; }
		set
		{
			bgm = value;
			Save("Bgm", value ? "1" : "0");
			if (Game.bgmSource != null)
			{
				Game.bgmSource.mute = !value;
			}
		}
	}

	public bool Sfx
	{
		get { return sfx; }
		set
		{
			sfx = value;
			Save("Sfx", value ? "1" : "0");
			if (Game.sfxSource != null)
			{
				Game.sfxSource.mute = !value;
			}
		}
	}

	public int Notification
	{
		get { return notification; }
		set
		{
			notification = value;
			Save("Notification", value.ToString());
		}
	}

	public bool ShowBuildingLv
	{
		get { return showBuildingLv; }
		set
		{
			showBuildingLv = value;
			Save("ShowBuildingLv", value ? "1" : "0");
		}
	}

	public string LastServer
	{
		get { return lastServer; }
		set
		{
			lastServer = value;
			Save("LastServer", value);
		}
	}

	public string HotSaleKey
	{
		get { return hotSaleKey; }
		set
		{
			hotSaleKey = value;
			Save("HotSaleKey", value);
		}
	}

	/// <summary>
	/// Set once ShareManager has offered the rate window on this device.
	/// </summary>
	public bool RateShown
	{
		get { return rateShown; }
		set
		{
			rateShown = value;
			Save("RateShown", value ? "1" : "0");
		}
	}

	/// <summary>
	/// Shown user events by event ID (see UserEventSaveUtil). Changes to the dictionary are kept
	/// once the property is assigned.
	/// </summary>
	public Dictionary<int, List<string>> UserEvent
	{
		get { return userEvent; }
		set
		{
			userEvent = value;
			Dictionary<string, List<string>> byKey = new Dictionary<string, List<string>>();
			foreach (KeyValuePair<int, List<string>> pair in value)
			{
				byKey[pair.Key.ToString()] = pair.Value;
			}
			Save("UserEvent", JsonMapper.ToJson(byKey));
		}
	}
}
