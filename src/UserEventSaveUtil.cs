/*
 * Records a shared event in the saved UserEvent map: a new event gets the list [eventID, ID,
 * type]; an existing one only gains Facebook or Twitter, each once.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Data;
using Scene;
using Data.Classes;
using LitJson;

static class UserEventSaveUtil
{
	public static void Add(int ID, int eventID, string type)
	{
		if(SaveData.saveData.UserEvent.ContainsKey(eventID))
		{
			List<string> eventData = SaveData.saveData.UserEvent[eventID];
			
			if(type == "Facebook" || type == "Twitter")
			{
				if(!eventData.Any(item=>item == type))
				{
					eventData.Add(type);
				}
			}
		}
		else
		{
			SaveData.saveData.UserEvent[eventID] = new List<string>(){eventID.ToString(), ID.ToString(), type};
		}

		// Reassigning runs the property's setter.
		SaveData.saveData.UserEvent = SaveData.saveData.UserEvent;
	}
}
