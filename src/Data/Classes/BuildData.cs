/*
 * Holds one building's state parsed from XML and computes its troop training-time and
 * resource-loss modifiers. ParseNode fills the fields, and ResData looks up the building's static
 * definition by BuildRes and caches it. Each modifier method picks a soldier type's branch, then
 * multiplies factors of the form 1 + rate from the owning city in GameData.gameData.userData.Citys
 * and from the building's level entry in ResData.Relation, returning the product minus 1.
 */
using UnityEngine;
using System;
using System.Xml.Linq;

namespace Data.Classes {
	public class BuildData : DataBase
	{
		public enum BuildStatus
		{
			Normal = 0,
			Building = 1,
			BuildWait = 2,
			Uping = 3,
			UpWait = 4,
			Work = 5
		}

		public int ID;
		public int BuildRes;
		public int CityID;
		public int X;
		public int Y;
		public string STime;
		public string ETime;
		public BuildStatus Status;
		public int Level;
		public int AddResID;
		public int AddResHour;
		public DateTime NextCollectTime = new DateTime();
		
		/// <summary>
		/// Looked up on first use. A missing BuildRes key leaves it null, so each later read
		/// retries the lookup and returns null until the entry exists.
		/// </summary>
		private BuildResData _resData;
		public BuildResData ResData {
			get {
				if (_resData == null) {
					GameData.gameData.envData.BuildRes.TryGetValue (BuildRes, out _resData);
				}
				return _resData;
			}
		}
		
		public BuildData ()
		{

		}

		public BuildData (XElement xml) : base(xml)
		{
		}
		
		public override void ParseNode(XElement xml)
		{
			switch (xml.Name.ToString ()) {
			case "ID":
				ID = xml.Int32Value ();
				break;
			case "BuildRes":
				BuildRes = xml.Int32Value ();
				break;
			case "CityID":
				CityID = xml.Int32Value ();
				break;
			case "X":
				X = xml.Int32Value ();
				break;
			case "Y":
				Y = xml.Int32Value ();
				break;
			case "STime":
				STime = xml.StringValue ();
				break;
			case "ETime":
				ETime = xml.StringValue ();
				break;
			case "Status":
				// Enum.Parse accepts a member name or a number. Text that is neither is ignored,
				// leaving Status at its earlier value, which is Normal for a new object.
				try {
					Status = (BuildStatus)Enum.Parse (typeof(BuildStatus), xml.StringValue ());
				} catch (Exception) {
				}
				break;
			case "Level":
				Level = xml.Int32Value ();
				break;
			case "AddResID":
				AddResID = xml.Int32Value ();
				break;
			case "AddResHour":
				AddResHour = xml.Int32Value ();
				break;
			case "NextCollectTime":
				NextCollectTime = DateTime.Parse(xml.StringValue ());
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Combines the city-wide and foot-specific city rates as (1 + a) * (1 + b), multiplies in
		/// the foot rate of the level's Relation entry, and subtracts 1. With a = 0.1, b = 0.2 and
		/// a level rate of 0.5: 1.1 * 1.2 = 1.32, times 1.5 = 1.98, result 0.98. A city missing
		/// from Citys gives 0.
		/// </summary>
		private float GetArFootSoliderTime() {
			CityData outCity = null;
			if(GameData.gameData.userData.Citys.TryGetValue(this.CityID, out outCity)) {
				float cityAb = outCity.Able.ar_SoliderTime;
				float cityTypeAb = outCity.Able.ar_FootSoliderTime;
				float totalAb = (1f + cityAb) * (1f + cityTypeAb) - 1f;
				// At level 0 the factor is forced to 1, so the result is 0 whatever the city
				// rates. Relation is indexed from level 1, so it needs at least Level entries.
				totalAb = Level > 0 ? (float)((1.0 + totalAb) * (1.0 + ResData.Relation[Level - 1].Able.ar_FootSoliderTime)) : 1.0f;
				return totalAb - 1f;
			}
			else {
				return 0;
			}
		}

		/// <summary>
		/// Same calculation as the foot version, using the tank-specific rates.
		/// </summary>
		private float GetArTankSoliderTime() {
			CityData outCity = null;
			if(GameData.gameData.userData.Citys.TryGetValue(this.CityID, out outCity)) {
				float cityAb = outCity.Able.ar_SoliderTime;
				float cityTypeAb = outCity.Able.ar_TankSoliderTime;
				float totalAb = (1f + cityAb) * (1f + cityTypeAb) - 1f;
				totalAb = Level > 0 ? (float)((1.0 + totalAb) * (1.0 + ResData.Relation[Level - 1].Able.ar_TankSoliderTime)) : 1.0f;
				return totalAb - 1f;
			}
			else {
				return 0;
			}
		}
		/// <summary>
		/// Same calculation as the foot version, using the air-specific rates.
		/// </summary>
		private float GetArAirSoliderTime() {
			CityData outCity = null;
			if(GameData.gameData.userData.Citys.TryGetValue(this.CityID, out outCity)) {
				float cityAb = outCity.Able.ar_SoliderTime;
				float cityTypeAb = outCity.Able.ar_AirSoliderTime;
				float totalAb = (1f + cityAb) * (1f + cityTypeAb) - 1f;
				totalAb = Level > 0 ? (float)((1.0 + totalAb) * (1.0 + ResData.Relation[Level - 1].Able.ar_AirSoliderTime)) : 1.0f;
				return totalAb - 1f;
			}
			else {
				return 0;
			}
		}

		/// <summary>
		/// Dispatches on soldier type; a null soldier or a type other than Foot, Tank or Air yields
		/// 0.
		/// </summary>
		public float GetArSoliderTime(SoldierResData soldierRes) {
			if (soldierRes != null) {
				switch(soldierRes.Type) {
				case SoldierResData.SoldierType.Foot:
					return this.GetArFootSoliderTime();
				case SoldierResData.SoldierType.Tank:
					return this.GetArTankSoliderTime();
				case SoldierResData.SoldierType.Air:
					return this.GetArAirSoliderTime();
				default:
					return 0f;
				}
			}
			else {
				return 0f;
			}
		}

		/// <summary>
		/// Unlike training time, there is no city-wide term. The city's foot loss rate and the
		/// level's Relation rate combine as (1 + a) * (1 + b) - 1, so 0.1 and 0.2 give 0.32. Level
		/// 0 or an unknown city gives 0.
		/// </summary>
		private float GetArFootSoliderResLoss() {
			CityData outCity = null;
			if(GameData.gameData.userData.Citys.TryGetValue(this.CityID, out outCity)) {
				float cityAb = outCity.Able.ar_FootSoliderResLoss;
				cityAb = Level > 0 ? (float)((1.0 + cityAb) * (1.0 + ResData.Relation[Level - 1].Able.ar_FootSoliderResLoss)) : 1.0f;
				return cityAb - 1;
			}
			else {
				return 0;
			}
		}

		/// <summary>
		/// Same as the foot loss calculation, using the tank-specific rates.
		/// </summary>
		private float GetArTankSoliderResLoss() {
			CityData outCity = null;
			if(GameData.gameData.userData.Citys.TryGetValue(this.CityID, out outCity)) {
				float cityAb = outCity.Able.ar_TankSoliderResLoss;
				cityAb = Level > 0 ? (float)((1.0 + cityAb) * (1.0 + ResData.Relation[Level - 1].Able.ar_TankSoliderResLoss)) : 1.0f;
				return cityAb - 1;
			}
			else {
				return 0;
			}
		}
		/// <summary>
		/// Same as the foot loss calculation, using the air-specific rates.
		/// </summary>
		private float GetArAirSoliderResLoss() {
			CityData outCity = null;
			if(GameData.gameData.userData.Citys.TryGetValue(this.CityID, out outCity)) {
				float cityAb = outCity.Able.ar_AirSoliderResLoss;
				cityAb = Level > 0 ? (float)((1.0 + cityAb) * (1.0 + ResData.Relation[Level - 1].Able.ar_AirSoliderResLoss)) : 1.0f;
				return cityAb - 1f;
			}
			else {
				return 0;
			}
		}
		
		/// <summary>
		/// Dispatches on soldier type; a null soldier or any other type yields 0.
		/// </summary>
		public float GetArSoliderResLoss(SoldierResData soldierRes) {
			if (soldierRes != null) {
				switch(soldierRes.Type) {
				case SoldierResData.SoldierType.Foot:
					return this.GetArFootSoliderResLoss();
				case SoldierResData.SoldierType.Tank:
					return this.GetArTankSoliderResLoss();
				case SoldierResData.SoldierType.Air:
					return this.GetArAirSoliderResLoss();
				default:
					return 0f;
				}
			}
			else {
				return 0f;
			}
		}
	}
}
