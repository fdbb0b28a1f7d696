using System;
using System.Collections.Generic;
using Data;
using Data.Classes;

/// <summary>
/// Glue to the device's local notifications: after each job start and when the notification
/// option changes, the whole schedule is rebuilt from the user's running jobs and hero actions.
/// </summary>
public static class NativeUnit
{
	/// <summary>
	/// With the option Off nothing is scheduled; with Daytime a notice due between 22:00 and 8:00
	/// (device time) waits until 8:00.
	/// </summary>
	public static void Update()
	{
		List<DateTime> times = new List<DateTime>();
		List<string> texts = new List<string>();
		UserData userData = GameData.gameData.userData;

		if (SaveData.saveData.Notification != 0 && userData != null)
		{
			foreach (Dictionary<int, JobData> jobs in new Dictionary<int, JobData>[] { userData.BuildJobs, userData.TechJobs, userData.SoldierJobs })
			{
				foreach (JobData job in jobs.Values)
				{
					if (job.Status != JobData.JobStatus.Run)
					{
						continue;
					}
					switch (job.Type)
					{
						case JobData.JobType.Build:
							Add(times, texts, job.ETime, job.ObjName + " is complete.");
							break;
						case JobData.JobType.Tech:
							Add(times, texts, job.ETime, job.ObjName + " research is complete.");
							break;
						case JobData.JobType.Soldier:
							Add(times, texts, job.ETime, job.ObjName + " training is complete.");
							break;
					}
				}
			}

			foreach (CityData city in userData.Citys.Values)
			{
				foreach (HeroData hero in city.Heros.Values)
				{
					ActionData action = hero.Action;
					// The actions that show a remaining time (ActionData.TimeStr).
					switch (action.Action)
					{
						case ActionData.ActionType.Training:
						case ActionData.ActionType.Money:
							Add(times, texts, action.ETime, hero.HeroName + " has finished training.");
							break;
						case ActionData.ActionType.AttackCity:
						case ActionData.ActionType.CaptureCity:
						case ActionData.ActionType.DestroyCity:
						case ActionData.ActionType.ResTrans:
						case ActionData.ActionType.HeroSend:
						case ActionData.ActionType.HelpAgainst:
							if (action.Status == ActionData.ActionStatus.Go)
							{
								Add(times, texts, action.ETime, hero.HeroName + " has reached " + action.DestName + ".");
							}
							else if (action.Status == ActionData.ActionStatus.Return)
							{
								Add(times, texts, action.ETime, hero.HeroName + " has returned.");
							}
							break;
					}
				}
			}
		}

		DateTime now = DateTime.Now;
		int[] seconds = new int[times.Count];
		for (int i = 0; i < times.Count; i++)
		{
			DateTime fire = now + TimeUtil.getTimeRemaining(times[i]);
			if (SaveData.saveData.Notification == 2)
			{
				if (fire.Hour >= 22)
				{
					fire = fire.Date.AddDays(1).AddHours(8);
				}
				else if (fire.Hour < 8)
				{
					fire = fire.Date.AddHours(8);
				}
			}
			seconds[i] = (int)Math.Ceiling((fire - now).TotalSeconds);
		}
		NativeBinding.scheduleLocalNotifications(seconds, texts.ToArray());
	}

	/// <summary>
	/// Only ends still ahead of the server clock are kept.
	/// </summary>
	private static void Add(List<DateTime> times, List<string> texts, DateTime eTime, string text)
	{
		if (TimeUtil.getTimeRemaining(eTime).TotalSeconds > 0)
		{
			times.Add(eTime);
			texts.Add(text);
		}
	}
}
