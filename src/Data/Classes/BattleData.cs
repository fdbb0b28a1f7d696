/*
 * Parses a battle report from XML into the attacking and defending armies, and turns their losses
 * back into compact result strings. Each class handles the child elements it knows in ParseNode
 * and ignores the rest. The army nodes are built first, then a Result node calls SetResult on
 * those same armies to fill experience, money, rewards and losses per troop type. Troop population
 * and strength, before and after losses, are counts multiplied by the per-type values in
 * GameData.gameData.envData.SoldierRes. When the defender has no role and no formation, Parse
 * generates a formation from the battle seed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Xml.Linq;

namespace Data.Classes
{
	public class BattleData : DataBase
	{
		public string WarID;
		public int Seed;
		/// <summary>
		/// Created when a Source node is parsed; later Result handling writes its outcome into this
		/// same object.
		/// </summary>
		public ArmyData attackerData;
		public ArmyData defenderData;
		public DateTime execTime;
		public int warResult;

		/// <summary>
		/// One side of the battle: identity, a single hero with stats, buff lists, troops, towers,
		/// skills and, after SetResult, rewards and losses. The arrays and lists start empty, so
		/// they hold no null when the XML lacks the matching node.
		/// </summary>
		public class ArmyData : DataBase
		{
			public int roleID;
			public string roleName=string.Empty;
			public string baseName=string.Empty;
			public string mapName=string.Empty;

			public FormationData formation=new FormationData();

			public class BuffData : DataBase
			{
				public string type;
				public string select;
				public string target;
				
				public float rate;
				public float value;

				public BuffData ()
				{
				}

				public BuffData (XElement xml) : base(xml)
				{
				}
				
				public override void ParseNode (XElement xml)
				{
					switch (xml.Name.ToString()) {
					case "Type":
						type=xml.StringValue();
						break;
					case "Select":
						select=xml.StringValue();
						break;
					case "Target":
						target=xml.StringValue();
						break;
					case "Rate":
						// Rate is stored as a fraction of the percentage in the XML, so 25 becomes
						// 0.25; Value is kept as given.
						rate=xml.SingleValue()/100f;
						break;
					case "Value":
						value=xml.SingleValue();
						break;
					}
				}
			}
			
			public BuffData[] ableDatas=new BuffData[0];
			public BuffData[] equipOptDatas=new BuffData[0];
			public BuffData[] itemAbleDatas=new BuffData[0];
			
			public int heroID;
			public string heroName=string.Empty;
			public int head;
			public int cls;
			public int lv;
			public int quality;

			public float hp;
			public float mp;
			public float attack;
			public float armor;
			
			public List<ItemData> items=new List<ItemData>();
			public List<EquipData> equips=new List<EquipData>();
			public int exp;
			public int money;
			public List<ItemData> funcItems=new List<ItemData>();
			
			/// <summary>
			/// Only ID, Count and Pos come from parsing; lost is written by SetResult, and rebirth
			/// is not set by either parse path in this class.
			/// </summary>
			public class SoldierData : DataBase
			{
				public int id;
				public int count;
				public int pos;
				public int lost;
				public int rebirth;

				public SoldierData ()
				{
				}

				public SoldierData (XElement xml) : base(xml)
				{
				}

				public override void ParseNode (XElement xml)
				{
					switch (xml.Name.ToString()) {
					case "ID":
						id=xml.Int32Value();
						break;
					case "Count":
						count=xml.Int32Value();
						break;
					case "Pos":
						pos=xml.Int32Value();
						break;
					}
				}
			}
			
			public SoldierData[] soldierDatas=new SoldierData[0];
			/// <summary>
			/// pop and str are the totals before battle, filled by the constructor; popLost and
			/// strLost are the matching totals for lost troops, filled by SetResult.
			/// </summary>
			public int pop;
			public int popLost;
			public int str;
			public int strLost;
			
			public class TowerData : DataBase
			{
				public int id;
				public int count;
				public int level;

				public TowerData ()
				{
				}

				public TowerData (XElement xml) : base(xml)
				{
				}

				public override void ParseNode (XElement xml)
				{
					switch (xml.Name.ToString()) {
					case "ID":
						id=xml.Int32Value();
						break;
					case "Count":
						count=xml.Int32Value();
						break;
					case "Level":
						level=xml.Int32Value();
						break;
					}
				}
			}
			
			public TowerData[] towerDatas=new TowerData[0];


			public class ItemData : DataBase
			{
				public int id;
				public int count;

				public ItemData ()
				{
				}

				public ItemData (XElement xml) : base(xml)
				{
				}

				public override void ParseNode (XElement xml)
				{
					switch (xml.Name.ToString()) {
					case "ID":
						id=xml.Int32Value();
						break;
					case "Count":
						count=xml.Int32Value();
						break;
					}
				}
			}
			
			public class SkillData : DataBase
			{
				public int id;
				public int lv;

				public SkillData ()
				{
				}

				public SkillData (XElement xml) : base(xml)
				{
				}

				public override void ParseNode (XElement xml)
				{
					switch (xml.Name.ToString()) {
					case "ID":
						id=xml.Int32Value();
						break;
					case "LV":
						lv=xml.Int32Value();
						break;
					}
				}
			}
			
			public SkillData[] skillDatas=new SkillData[0];

			/// <summary>
			/// The base constructor parses before this body runs, so soldierDatas already holds the
			/// parsed troops. Each type adds count times its Popu and FightValue, and slots with id
			/// or count 0 are skipped. For example, 10 soldiers of a type with Popu 2 add 20 to
			/// pop.
			/// </summary>
			public ArmyData (XElement xml) : base(xml)
			{
				foreach (SoldierData i in soldierDatas) {
					if (i.id == 0 || i.count == 0) {
						continue;
					}
					
					pop += i.count * GameData.gameData.envData.SoldierRes [i.id].Popu;
					str += i.count * GameData.gameData.envData.SoldierRes [i.id].FightValue;
				}
			}
			
			public override void ParseNode (XElement xml)
			{
				switch (xml.Name.ToString()) {
				case "RoleID":
					roleID = xml.Int32Value ();
					break;
				case "RoleName":
					roleName = xml.StringValue ();
					break;
				case "CityName":
					baseName = xml.StringValue ();
					break;
				case "MapName":
					mapName = xml.StringValue ();
					break;
				case "Able":
					ableDatas = DataUtil.PareseArrayNode<BuffData> (xml, "row");
					break;
				case "EquipOpt":
					equipOptDatas = DataUtil.PareseArrayNode<BuffData> (xml, "row");
					break;
				case "ItemAble":
					itemAbleDatas = DataUtil.PareseArrayNode<BuffData> (xml, "row");
					break;

				case "Towers":
					towerDatas = DataUtil.PareseArrayNode<TowerData> (xml, "row");
					break;

				case "Formation":
					// The formation arrives as text, so it is wrapped as
					// <Formation><Formation>text</Formation></Formation> to give the FormationData
					// constructor an element of that nested shape.
					formation = new FormationData (new XElement ("Formation",
						new XElement ("Formation", xml.StringValue ())));
					break;
				case "Heros":
					// Only the first row under Heros is read, so an army carries at most one hero,
					// and its troops and skills come from that row.
					XElement xhero = xml.Element ("row");
					if (xhero != null) {
						foreach (XElement i in xhero.Elements()) {
							switch (i.Name.ToString()) {
							case "HeroID":
								heroID = i.Int32Value ();
								break;
							case "Level":
								lv = i.Int32Value ();
								break;
							case "HP":
								hp = i.SingleValue ();
								break;
							case "MP":
								mp = i.SingleValue ();
								break;
							case "Attack":
								attack = i.SingleValue ();
								break;
							case "Armor":
								armor = i.SingleValue ();
								break;
							case "Head":
								head = i.Int32Value ();
								break;
							case "HeroName":
								heroName = i.StringValue ();
								break;
							case "Quality":
								quality = i.Int32Value ();
								break;
							case "Class":
								cls = i.Int32Value ();
								break;
							case "Soldiers":
								soldierDatas = DataUtil.PareseArrayNode<SoldierData> (i, "row");
								// Rows without a position get their 1-based index, so three rows
								// with Pos 0 end with positions 1, 2 and 3, while a row with an
								// explicit Pos keeps it.
								for (int j = soldierDatas.Length - 1; j >= 0; j--) {
									if (soldierDatas [j].pos == 0) {
										soldierDatas [j].pos = j + 1;
									}
								}
								break;
							case "Skills":
								skillDatas = DataUtil.PareseArrayNode<SkillData> (i, "row");
								break;
							}
						}
					}
					break;
				}
			}
			
			/// <summary>
			/// Fills the post-battle part of the army from a node shaped Heros/row. It relies on
			/// soldierDatas already being parsed, since losses are matched against it. Items,
			/// funcItems and equips are appended rather than replaced.
			/// </summary>
			public void SetResult (XElement xml)
			{
				XElement xhero = xml.Element ("Heros");
				if (xhero == null) {
					return;
				}
				
				xhero = xhero.Element ("row");
				if (xhero == null) {
					return;
				}
				
				foreach (XElement i in xhero.Elements()) {
					switch (i.Name.ToString()) {
					case "Exp":
						exp = i.Int32Value ();
						break;
					case "Money":
						money = i.Int32Value ();
						break;
					case "Soldiers":
						
						foreach (XElement j in i.Elements("row")) {

							int jid = j.ElementOrDefault ("ID").Int32Value ();
							// Losses go to the first troop with the same ID, and rows for IDs the
							// army lacks are dropped. Lost is capped at count, so 15 reported
							// against 10 soldiers records 10.
							SoldierData jd = soldierDatas.Where (l => l.id == jid).FirstOrDefault ();
							if (jd != null) {
								jd.lost = Mathf.Min (jd.count, j.ElementOrDefault ("Count").Int32Value ());
							}
						}

						break;
					case "Items":
						
						foreach (XElement j in i.Elements("row")) {
							items.Add (new ArmyData.ItemData (j));
						}

						break;
					case "FuncItems":
						
						foreach (XElement j in i.Elements("row")) {
							funcItems.Add (new ArmyData.ItemData (j));
						}
						
						break;
					case "Equips":
						
						foreach (XElement j in i.Elements("row")) {
							equips.Add (new EquipData (j));
						}
						
						break;
					}
				}
				
				// Orders reward items by ascending ID.
				items.Sort ((x, y) => x.id - y.id);
				
				// The totals are reset before summing so they reflect only the current losses;
				// losing 4 of a type with FightValue 5 adds 20 to strLost.
				popLost = 0;
				strLost = 0;
				foreach (SoldierData i in soldierDatas) {
					
					if (i.id == 0 || i.count == 0) {
						continue;
					}
					
					popLost += i.lost * GameData.gameData.envData.SoldierRes [i.id].Popu;
					strLost += i.lost * GameData.gameData.envData.SoldierRes [i.id].FightValue;
				}
			}
		}

		public BattleData (XElement xml) : base(xml)
		{
			
		}

		/// <summary>
		/// Runs after the base parse has handled every child node, so the check sees both parsed
		/// armies. An attacker with roleID above 1 facing a defender with roleID 0 and an empty
		/// formation gets a formation generated from Seed and the defender's troop count.
		/// </summary>
		public override void Parse(XElement xml)
		{
			base.Parse(xml);
			if (attackerData.roleID > 1 && defenderData.roleID == 0 && defenderData.formation.IsEmpty) {
				defenderData.formation.Random(Seed, defenderData.soldierDatas.Length);
			}
		}
		
		public override void ParseNode (XElement xml)
		{
			switch (xml.Name.ToString()) {
			case "WarID":
				WarID = xml.StringValue ();
				break;
			case "Seed":
				Seed = xml.Int32Value ();
				break;
			case "Source":
				attackerData = new ArmyData (xml);
				break;
			case "Dest":
				defenderData = new ArmyData (xml);
				break;
			case "ExecTime":
				// The parsed time is converted to local time before it is stored.
				execTime = xml.DateTimeValue ().ToLocalTime ();
				break;
			// The Source and Dest children here call SetResult on armies created by the top-level
			// Source and Dest nodes, so those nodes must come before Result in the document.
			case "Result":
				foreach (XElement i in xml.Elements()) {
					switch (i.Name.ToString()) {
					case "WarRs":
						warResult = i.Int32Value ();
						break;
					case "Source":
						attackerData.SetResult (i);
						break;
					case "Dest":
						defenderData.SetResult (i);
						break;
					}
				}
				break;
			}
		}

		/// <summary>
		/// Builds one string per army in the form roleID,heroID,hp,0,mp: id,lost|id,lost:
		/// id,rebirth. Every troop appears in the loss part, even with lost 0, but only troops with
		/// rebirth above 0 appear in the last part. Role 5, hero 3, hp 100, mp 20, with troop 7
		/// losing 2 and troop 8 losing 0 with rebirth 1, gives "5,3,100,0,20: 7,2|8,0: 8,1".
		/// </summary>
		public void ResultString (out string aRestString, out string dRestString)
		{
			var army = attackerData;
			aRestString = string.Join(",", new string[]{
				army.roleID.ToString(),
				army.heroID.ToString(),
				army.hp.ToString(),
				0.ToString(),
				army.mp.ToString()
			});
			aRestString += ": ";
			List<string> soldierList = new List<string>();
			List<string> rebirthList = new List<string>();
			foreach (var i in army.soldierDatas) {
				soldierList.Add(string.Join(",", new string[]{
					i.id.ToString(),
					i.lost.ToString()
				}));
				if (i.rebirth > 0) {
					rebirthList.Add(string.Join(",", new string[]{
						i.id.ToString(),
						i.rebirth.ToString()
					}));
				}
			}
			aRestString += string.Join("|", soldierList.ToArray());
			aRestString += ": ";
			aRestString += string.Join("|", rebirthList.ToArray());
			
			army = defenderData;
			dRestString = string.Join(",", new string[]{
				army.roleID.ToString(),
				army.heroID.ToString(),
				army.hp.ToString(),
				0.ToString(),
				army.mp.ToString()
			});
			dRestString += ": ";
			// Both lists are reused for the defender, so they are emptied first to keep attacker
			// entries out.
			soldierList.Clear();
			rebirthList.Clear();
			foreach (var i in army.soldierDatas) {
				soldierList.Add(string.Join(",", new string[]{
					i.id.ToString(),
					i.lost.ToString()
				}));
				if (i.rebirth > 0) {
					rebirthList.Add(string.Join(",", new string[]{
						i.id.ToString(),
						i.rebirth.ToString()
					}));
				}
			}
			dRestString += string.Join("|", soldierList.ToArray());
			dRestString += ": ";
			dRestString += string.Join("|", rebirthList.ToArray());
		}
	}
}
