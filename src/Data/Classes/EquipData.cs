using System;
using System.Xml.Linq;

namespace Data.Classes {
	/// <summary>
	/// An equipment piece: a resource row of Env EquipRes (keyed by ResID), an owned item in
	/// User/Equips (keyed by EquipID) or a worn one in a hero's Equips (keyed by EquipType).
	/// </summary>
	public class EquipData : DataBase, IComparable
	{
		/// <summary>
		/// Numeric values are the server's; they key HeroData.Equips.
		/// </summary>
		public enum EquipType
		{
			NONE = 0,
			Weapon,
			Gloves,
			Cuff,
			Helmet,
			Chest,
			Pants,
			Boots,
			Amulet,
			Mount,
			Skill,
			Item
		}

		/// <summary>
		/// A hero's equipment slots in display order.
		/// </summary>
		public static EquipType[] equipTypes = new EquipType[] {
			EquipType.Weapon, EquipType.Gloves, EquipType.Cuff, EquipType.Helmet, EquipType.Chest,
			EquipType.Pants, EquipType.Boots, EquipType.Amulet, EquipType.Mount
		};

		public int EquipID;
		public int ResID;
		public EquipType equipType;
		/// <summary>
		/// The hero wearing it; 0 = in the bag.
		/// </summary>
		public int HeroID;
		/// <summary>
		/// Hero level required to wear it.
		/// </summary>
		public int HeroLevel;
		public int Class;
		public int Quality;
		public int StarLev;
		public int Count;
		/// <summary>
		/// Bonus of the star level in percent.
		/// </summary>
		public int StarUpRate;
		public string EquipName;
		public string Desc;
		public string SlotName;
		public int MoneySell;
		public int PointSell;
		public BaseData Base = new BaseData();
		public EquipExpandData[] Expand = new EquipExpandData[0];
		public EquipExGemData[] ExGemList = new EquipExGemData[0];
		/// <summary>
		/// The compose recipe; null when the XML has no Rel node.
		/// </summary>
		public RelData Rel;

		private SkillResData _skillResData;
		public SkillResData SkillResData {
			get {
				if (_skillResData == null) {
					GameData.gameData.envData.SkillRes.TryGetValue (ResID, out _skillResData);
				}
				return _skillResData;
			}
		}

		public EquipData ()
		{

		}

		public EquipData (XElement xml) : base(xml)
		{
		}

		public override void ParseNode(XElement xml)
		{
			switch (xml.Name.ToString ()) {
			case "EquipID":
				EquipID = xml.Int32Value ();
				break;
			case "ResID":
				ResID = xml.Int32Value ();
				break;
			case "EquipType":
				equipType = (EquipType)xml.Int32Value ();
				break;
			case "HeroID":
				HeroID = xml.Int32Value ();
				break;
			case "HeroLevel":
				HeroLevel = xml.Int32Value ();
				break;
			case "Class":
				Class = xml.Int32Value ();
				break;
			case "Quality":
				Quality = xml.Int32Value ();
				break;
			case "StarLev":
				StarLev = xml.Int32Value ();
				break;
			case "Count":
				Count = xml.Int32Value ();
				break;
			case "StarUpRate":
				StarUpRate = xml.Int32Value ();
				break;
			case "EquipName":
				EquipName = xml.StringValue ();
				break;
			case "Desc":
				Desc = xml.StringValue ();
				break;
			case "SlotName":
				SlotName = xml.StringValue ();
				break;
			case "MoneySell":
				MoneySell = xml.Int32Value ();
				break;
			case "PointSell":
				PointSell = xml.Int32Value ();
				break;
			case "Base":
				Base = new BaseData (xml);
				break;
			case "Expand":
				Expand = DataUtil.PareseArrayNode<EquipExpandData> (xml, "row");
				break;
			case "ExGemList":
				ExGemList = DataUtil.PareseArrayNode<EquipExGemData> (xml, "row");
				break;
			case "Rel":
				Rel = new RelData (xml);
				break;
			default:
				break;
			}
		}

		/// <summary>
		/// Higher quality first, then by ResID, then by EquipID.
		/// </summary>
		public int CompareTo(object obj)
		{
			EquipData other = (EquipData)obj;
			if (Quality != other.Quality)
				return other.Quality - Quality;
			if (ResID != other.ResID)
				return ResID - other.ResID;
			return EquipID - other.EquipID;
		}

		/// <summary>
		/// Base stats added to the hero.
		/// </summary>
		public class BaseData : DataBase
		{
			public int Attack;
			public int Armor;
			public int HP;
			public int MP;

			public BaseData ()
			{
			}

			public BaseData (XElement xml) : base(xml)
			{
			}

			public override void ParseNode(XElement xml)
			{
				switch (xml.Name.ToString ()) {
				case "Attack":
					Attack = xml.Int32Value ();
					break;
				case "Armor":
					Armor = xml.Int32Value ();
					break;
				case "HP":
					HP = xml.Int32Value ();
					break;
				case "MP":
					MP = xml.Int32Value ();
					break;
				default:
					break;
				}
			}
		}

		/// <summary>
		/// One extension attribute, shown as its text.
		/// </summary>
		public class EquipExpandData : DataBase
		{
			public string Text;

			public override void ParseNode(XElement xml)
			{
				switch (xml.Name.ToString ()) {
				case "Text":
					Text = xml.StringValue ();
					break;
				default:
					break;
				}
			}
		}

		/// <summary>
		/// A smelted gem with its attributes.
		/// </summary>
		public class EquipExGemData : DataBase
		{
			public EquipExpandData[] Expand = new EquipExpandData[0];

			public override void ParseNode(XElement xml)
			{
				switch (xml.Name.ToString ()) {
				case "Expand":
					Expand = DataUtil.PareseArrayNode<EquipExpandData> (xml, "row");
					break;
				default:
					break;
				}
			}
		}

		/// <summary>
		/// Compose recipe: the materials (equipment ResIDs with counts) and the gold it costs.
		/// </summary>
		public class RelData : DataBase
		{
			public IDCountData[] Items = new IDCountData[0];
			public int Money;

			public RelData ()
			{
			}

			public RelData (XElement xml) : base(xml)
			{
			}

			public override void ParseNode(XElement xml)
			{
				switch (xml.Name.ToString ()) {
				case "Items":
					Items = DataUtil.PareseArrayNode<IDCountData> (xml, "row");
					break;
				case "Money":
					Money = xml.Int32Value ();
					break;
				default:
					break;
				}
			}
		}
	}
}
