using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace Data.Classes {
	/// <summary>
	/// A city read from User/Citys/City, User/LossCitys/row, Map_CityInfo and Map_StarInfo. Rows
	/// merge in place, and nothing here reads Env while parsing, because the first User is parsed
	/// before Env exists.
	/// </summary>
	public class CityData : DataBase
	{
		/// <summary>
		/// Size of one planet map section in world units; it must match the Map size of the
		/// planet/planet1 stage, whose sections are laid side by side.
		/// </summary>
		private const int GridWidth = 2000;
		private const int GridHeight = 2000;

		public int CityID;
		public string CityName;
		public int Class;
		public int RoleID;
		public string RoleName;
		public string GuildName;
		/// <summary>
		/// The owner's record; null when the XML has no Role node.
		/// </summary>
		public RoleData Role;
		/// <summary>
		/// 0 for a city of its own; otherwise the former owner of a city being transferred.
		/// </summary>
		public int OldRoleID;
		public string OldRoleName;
		public DateTime TransEndTime;
		/// <summary>
		/// Section id: 10000 * planet + (x + 1) * 100 + (y + 1), x and y the section's grid cell.
		/// </summary>
		public int MapID;
		/// <summary>
		/// Position inside the section.
		/// </summary>
		public int X;
		public int Y;
		public int Popu;
		public int MaxPopu;
		public int Strong;
		public int MaxStrong;
		public int RepairStrongMoney;
		/// <summary>
		/// Collection rate in percent of AddResHour.
		/// </summary>
		public float ResCollRate;
		public Dictionary<int, IDCountData> Items = new Dictionary<int, IDCountData>();
		public Dictionary<int, IDCountData> ResLimit = new Dictionary<int, IDCountData>();
		/// <summary>
		/// Keyed by soldier ResID.
		/// </summary>
		public Dictionary<int, IDCountData> Soldiers = new Dictionary<int, IDCountData>();
		public Dictionary<int, IDCountData> DefSoldiers = new Dictionary<int, IDCountData>();
		public Dictionary<int, HeroData> Heros = new Dictionary<int, HeroData>();
		public Dictionary<int, BuildData> Builds = new Dictionary<int, BuildData>();
		/// <summary>
		/// Ruin slots: ID 1 to 20, Count 1 = locked.
		/// </summary>
		public List<IDCountData> RuinList = new List<IDCountData>();
		public AbleData Able = new AbleData();

		public int PlanetID {
			get { return (MapID % 100000) / 10000; }
		}

		public bool IsMain {
			get { return CityID == GameData.gameData.userData.MainCityID; }
		}

		/// <summary>
		/// World position on the planet: the section's origin plus X, Y.
		/// </summary>
		public Vector2 PosOfWorld {
			get {
				Vector2 grid = MapIDToGrid(MapID);
				return new Vector2(grid.x * GridWidth + X, grid.y * GridHeight + Y);
			}
		}

		public CityData ()
		{

		}

		/// <summary>
		/// Section grid cell (x, y) of a section id; 10302 gives (2, 1).
		/// </summary>
		public static Vector2 MapIDToGrid(int mapID)
		{
			int grid = mapID % 10000;
			return new Vector2(grid / 100 - 1, grid % 100 - 1);
		}

		/// <summary>
		/// Never null: a resource the city lacks reads as a count of 0.
		/// </summary>
		public IDCountData GetItem(int id)
		{
			IDCountData data;
			return Items.TryGetValue(id, out data) ? data : new IDCountData(id, 0);
		}

		public IDCountData GetResLimit(int id)
		{
			IDCountData data;
			return ResLimit.TryGetValue(id, out data) ? data : new IDCountData(id, 0);
		}

		public override void ParseNode(XElement xml)
		{
			switch (xml.Name.ToString ()) {
			case "CityID":
				CityID = xml.Int32Value ();
				break;
			case "CityName":
				CityName = xml.StringValue ();
				break;
			case "Class":
				Class = xml.Int32Value ();
				break;
			case "RoleID":
				RoleID = xml.Int32Value ();
				break;
			case "RoleName":
				RoleName = xml.StringValue ();
				break;
			case "GuildName":
				GuildName = xml.StringValue ();
				break;
			case "Role":
				Role = new RoleData (xml);
				break;
			case "OldRoleID":
				OldRoleID = xml.Int32Value ();
				break;
			case "OldRoleName":
				OldRoleName = xml.StringValue ();
				break;
			case "TransEndTime":
				TransEndTime = xml.DateTimeValue ();
				break;
			case "MapID":
				MapID = xml.Int32Value ();
				break;
			case "X":
				X = xml.Int32Value ();
				break;
			case "Y":
				Y = xml.Int32Value ();
				break;
			case "Popu":
				Popu = xml.Int32Value ();
				break;
			case "MaxPopu":
				MaxPopu = xml.Int32Value ();
				break;
			case "Strong":
				Strong = xml.Int32Value ();
				break;
			case "MaxStrong":
				MaxStrong = xml.Int32Value ();
				break;
			case "RepairStrongMoney":
				RepairStrongMoney = xml.Int32Value ();
				break;
			case "ResCollRate":
				ResCollRate = xml.SingleValue ();
				break;
			case "Items":
				DataUtil.PareseDicNode (xml, Items, "row", "ID");
				break;
			case "ResLimit":
				DataUtil.PareseDicNode (xml, ResLimit, "row", "ID");
				break;
			case "Soldiers":
				DataUtil.PareseDicNode (xml, Soldiers, "row", "ID");
				break;
			case "DefSoldiers":
				DataUtil.PareseDicNode (xml, DefSoldiers, "row", "ID");
				break;
			case "Heros":
				DataUtil.PareseDicNode (xml, Heros, "row", "HeroID");
				break;
			case "Builds":
				DataUtil.PareseDicNode (xml, Builds, "row", "ID");
				break;
			case "RuinList":
				RuinList = new List<IDCountData> (DataUtil.PareseArrayNode<IDCountData> (xml, "row"));
				break;
			case "Able":
				Able = new AbleData (xml);
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// City-wide ability rates; fields absent from the XML stay 0.
		/// </summary>
		public class AbleData : DataBase
		{
			public float ar_SoliderTime;
			public float ar_FootSoliderTime;
			public float ar_TankSoliderTime;
			public float ar_AirSoliderTime;
			public float ar_FootSoliderResLoss;
			public float ar_TankSoliderResLoss;
			public float ar_AirSoliderResLoss;
			public float ar_BuildResLoss;
			public float ar_BuildTime;

			public AbleData ()
			{
			}

			public AbleData (XElement xml) : base(xml)
			{
			}

			public override void ParseNode(XElement xml)
			{
				switch (xml.Name.ToString ()) {
				case "ar_SoliderTime":
					ar_SoliderTime = xml.SingleValue ();
					break;
				case "ar_FootSoliderTime":
					ar_FootSoliderTime = xml.SingleValue ();
					break;
				case "ar_TankSoliderTime":
					ar_TankSoliderTime = xml.SingleValue ();
					break;
				case "ar_AirSoliderTime":
					ar_AirSoliderTime = xml.SingleValue ();
					break;
				case "ar_FootSoliderResLoss":
					ar_FootSoliderResLoss = xml.SingleValue ();
					break;
				case "ar_TankSoliderResLoss":
					ar_TankSoliderResLoss = xml.SingleValue ();
					break;
				case "ar_AirSoliderResLoss":
					ar_AirSoliderResLoss = xml.SingleValue ();
					break;
				case "ar_BuildResLoss":
					ar_BuildResLoss = xml.SingleValue ();
					break;
				case "ar_BuildTime":
					ar_BuildTime = xml.SingleValue ();
					break;
				default:
					break;
				}
			}
		}

		/// <summary>
		/// The city owner's record, as far as the attack windows show it.
		/// </summary>
		public class RoleData : DataBase
		{
			public string GuildName;

			public RoleData ()
			{
			}

			public RoleData (XElement xml) : base(xml)
			{
			}

			public override void ParseNode(XElement xml)
			{
				switch (xml.Name.ToString ()) {
				case "GuildName":
					GuildName = xml.StringValue ();
					break;
				default:
					break;
				}
			}
		}
	}
}
