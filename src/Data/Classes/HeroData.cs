/*
 * Keeps a hero's full state read from XML and derives action flags and slot layouts from it.
 * ParseNode stores each element by name, and the Action element also sets Idle, canRecall and
 * canShortcut. Once every element has been read, including the slot counts, Parse moves the
 * Soldiers and Skills lists into fixed slots. The static table SoldierSaveDic holds copies of
 * heroes' soldier slots taken from the cities in GameData, and it is emptied whenever Game raises
 * its reset event. Two string builders turn the slotted soldiers, plus one pending change, into
 * pipe-separated text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Data.Classes {
    public class HeroData : DataBase {
        public int HeroID;
        public int RoleID;
        public string RoleName;
        public int CityID;
        public string HeroName;
        public int HeroRes;
        public int Head;
        public int WinStreak;
        public int Class;
        public int Sex;
        public int Level;
        public int SoldierPosCount;
        public int Exp;
        public int UpExp;
        public int ProPoint;
        public int Money;
        public int HeroIndex;
        public int Power;
        public int Agile;
        public int Phys;
        public int Wisdom;
        public int Power_e;
        public int Agile_e;
        public int Phys_e;
        public int Wisdom_e;
        public int Power_b;
        public int Agile_b;
        public int Phys_b;
        public int Wisdom_b;
        public int Power_w;
        public int Agile_w;
        public int Phys_w;
        public int Wisdom_w;
        public int HP;
        public int MP;
        public int Attack;
        public int Armor;
        public float ActionSpeed = 1;
        public int Speed;
        public int FightValue;
        public int MaxPopu;
        public int Popu;
        public int MaxBear;
        public int Quality;
        public int Mount;
        public int WinCount;
        public int FailCount;
        public int AutoAgainst;
        public string LastHealTime;
        public int MaxSkillCount;
        public int Formation;
        public string FormationName;
        public int MaxFormationCount;
        public ActionData Action = new ActionData();
        public Dictionary<int, IDCountData> Items = new Dictionary<int, IDCountData>();
        public IDCountData[] Soldiers = new IDCountData[0];
        public SkillData[] Skills = new SkillData[0];
        public Dictionary<int, EquipData> Equips = new Dictionary<int, EquipData>();
        /// <summary>
        /// Five blank formations give CurFormaton something to return before any Formations element
        /// arrives. Parsing that element replaces the array with however many rows it holds.
        /// </summary>
        public FormationData[] Formations = new FormationData[]{ new FormationData(), new FormationData(),
            new FormationData(), new FormationData(), new FormationData()};
        /// <summary>
        /// Idle starts true, and canRecall and canShortcut start false; all three change only when
        /// an Action element is parsed.
        /// </summary>
        public bool Idle = true;
        public bool canRecall,canShortcut;
        public int ArenaOrder;
        public int ArenaPrize;
        public int ArenaDeltaOrder;
        /// <summary>
        /// Static, so the snapshots are shared by every HeroData and keyed by HeroID; SoldierSave
        /// and SoldierSaveAll fill it.
        /// </summary>
        public static Dictionary<int, IDCountData[]> SoldierSaveDic = new Dictionary<int, IDCountData[]>();

        public FormationData CurFormaton {
            // Formation is one-based: it is clamped into 1..MaxFormationCount and then reduced by
            // one. With MaxFormationCount 3, Formation 0 gives index 0 and Formation 7 gives index
            // 2.
            get { return Formations[Mathf.Clamp(Formation, 1, MaxFormationCount) - 1]; }
        }

        public HeroData() {

        }

        public HeroData(XElement xml)
            : base(xml) {
        }

        /// <summary>
        /// Runs once for the type, so the reset handler is subscribed only once, however many
        /// heroes are created.
        /// </summary>
        static HeroData() {
            Game.OnRestStaticValue += new GlobalEventHandler(Game_OnRestStaticValue);
        }

        static void Game_OnRestStaticValue() {
            if (SoldierSaveDic != null) SoldierSaveDic.Clear();
        }

        public override void Parse(XElement xml) {
            base.Parse(xml);
            {
                // Soldier slots are one-based by Pos. With SoldierPosCount 3, entries at Pos 2 and
                // Pos 4 give [null, entry, null], because Pos 4 is past the end and is dropped.
                // Null entries and entries with a Count of zero or less are dropped too. If two
                // entries share a Pos, the later one stays.
                IDCountData[] arr = new IDCountData[SoldierPosCount];
                foreach (var idC in Soldiers) {
                    if (idC == null || idC.Count <= 0 || idC.Pos <= 0 || idC.Pos > arr.Length) continue;
                    arr[idC.Pos - 1] = idC;
                }
                Soldiers = arr;
            }
            {
                // Skills use a zero-based Position, unlike Soldiers. Position 0 fills the first of
                // MaxSkillCount slots, and a Position at or beyond MaxSkillCount is dropped; when
                // MaxSkillCount is 0, every skill is dropped.
                SkillData[] arr = new SkillData[MaxSkillCount];
                foreach (var s in Skills) {
                    if (s.Position >= arr.Length) continue;
                    arr[s.Position] = s;
                }
                Skills = arr;
            }
        }

        public override void ParseNode(XElement xml) {
            switch (xml.Name.ToString()) {
                case "HeroID": HeroID = xml.Int32Value(); break;
                case "RoleID": RoleID = xml.Int32Value(); break;
                case "RoleName": RoleName = xml.StringValue(); break;
                case "CityID": CityID = xml.Int32Value(); break;
                case "HeroName": HeroName = xml.StringValue(); break;
                case "HeroRes": HeroRes = xml.Int32Value(); break;
                case "Head": Head = xml.Int32Value(); break;
                case "WinStreak": WinStreak = xml.Int32Value(); break;
                case "Class": Class = xml.Int32Value(); break;
                case "Sex": Sex = xml.Int32Value(); break;
                case "Level": Level = xml.Int32Value(); break;
                case "SoldierPosCount": SoldierPosCount = xml.Int32Value(); break;
                case "Exp": Exp = xml.Int32Value(); break;
                case "UpExp": UpExp = xml.Int32Value(); break;
                case "ProPoint": ProPoint = xml.Int32Value(); break;
                case "Power": Power = xml.Int32Value(); break;
                case "Agile": Agile = xml.Int32Value(); break;
                case "Phys": Phys = xml.Int32Value(); break;
                case "Wisdom": Wisdom = xml.Int32Value(); break;
                case "Power_e": Power_e = xml.Int32Value(); break;
                case "Agile_e": Agile_e = xml.Int32Value(); break;
                case "Phys_e": Phys_e = xml.Int32Value(); break;
                case "Wisdom_e": Wisdom_e = xml.Int32Value(); break;
                case "Power_b": Power_b = xml.Int32Value(); break;
                case "Agile_b": Agile_b = xml.Int32Value(); break;
                case "Phys_b": Phys_b = xml.Int32Value(); break;
                case "Wisdom_b": Wisdom_b = xml.Int32Value(); break;
                case "Power_w": Power_w = xml.Int32Value(); break;
                case "Agile_w": Agile_w = xml.Int32Value(); break;
                case "Phys_w": Phys_w = xml.Int32Value(); break;
                case "Wisdom_w": Wisdom_w = xml.Int32Value(); break;
                case "HP": HP = xml.Int32Value(); break;
                case "MP": MP = xml.Int32Value(); break;
                case "Attack": Attack = xml.Int32Value(); break;
                case "Armor": Armor = xml.Int32Value(); break;
                case "Speed": Speed = xml.Int32Value(); break;
                case "FightValue": FightValue = xml.Int32Value(); break;
                case "MaxPopu": MaxPopu = xml.Int32Value(); break;
                case "Popu": Popu = xml.Int32Value(); break;
                case "MaxBear": MaxBear = xml.Int32Value(); break;
                case "Quality": Quality = xml.Int32Value(); break;
                case "Mount": Mount = xml.Int32Value(); break;
                case "WinCount": WinCount = xml.Int32Value(); break;
                case "FailCount": FailCount = xml.Int32Value(); break;
                case "Formation": Formation = xml.Int32Value(); break;
                case "ActionSpeed": ActionSpeed = xml.SingleValue(); break;
                case "AutoAgainst": AutoAgainst = xml.Int32Value(); break;
                case "Action":
                    Action = new ActionData(xml);
                    // Only ActionType.None counts as idle; every other action marks the hero as
                    // busy.
                    Idle = Action.Action == ActionData.ActionType.None;
                    // Any type or status not listed below leaves canRecall and canShortcut as they
                    // were before this element.
                    switch (Action.Action) {
                        case ActionData.ActionType.None:
                        case ActionData.ActionType.Against:
                        case ActionData.ActionType.AttackDemon:
                        case ActionData.ActionType.Team:
                            canRecall = false;
                            canShortcut = false;
                            break;
                        case ActionData.ActionType.Training:
                        case ActionData.ActionType.Money:
                            canRecall = true;
                            canShortcut = false;
                            break;
                        // For HelpAgainst, recall is allowed only while going or running, and
                        // shortcut is allowed while going, running or returning.
                        case ActionData.ActionType.HelpAgainst:
                            switch (Action.Status) {
                                case ActionData.ActionStatus.None:
                                case ActionData.ActionStatus.Fight:
                                    canRecall = false;
                                    canShortcut = false;
                                    break;
                                case ActionData.ActionStatus.Return:
                                    canRecall = false;
                                    canShortcut = true;
                                    break;
                                case ActionData.ActionStatus.Go:
                                case ActionData.ActionStatus.Run:
                                    canRecall = true;
                                    canShortcut = true;
                                    break;
                            }
                            break;
                        // For city actions, resource transfers and hero sends, recall is allowed
                        // only while going, and shortcut is allowed while going, running or
                        // returning.
                        case ActionData.ActionType.AttackCity:
                        case ActionData.ActionType.CaptureCity:
                        case ActionData.ActionType.DestroyCity:
                        case ActionData.ActionType.ResTrans:
                        case ActionData.ActionType.HeroSend:
                            switch (Action.Status) {
                                case ActionData.ActionStatus.None:
                                case ActionData.ActionStatus.Fight:
                                    canRecall = false;
                                    canShortcut = false;
                                    break;
                                case ActionData.ActionStatus.Run:
                                case ActionData.ActionStatus.Return:
                                    canRecall = false;
                                    canShortcut = true;
                                    break;
                                case ActionData.ActionStatus.Go:
                                    canRecall = true;
                                    canShortcut = true;
                                    break;
                            }
                            break;
                    }
                    // Shortcut also needs time left before Action.ETime; once the end time has
                    // passed, it is turned off whatever the table above chose. Because the & does
                    // not short-circuit, the remaining time is still evaluated when canShortcut is
                    // already false.
                    canShortcut = canShortcut & TimeUtil.getTimeRemaining(Action.ETime).TotalMilliseconds > 0;
                    break;
                case "Items":
                    // Items and Equips are never reassigned: the existing dictionaries are handed
                    // to the helper, with "ID" and "EquipType" as the key names.
                    DataUtil.PareseDicNode(xml, Items, "row", "ID");
                    break;
                case "Soldiers":
                    // Stored here as a plain list; Parse later moves each entry to its Pos slot.
                    Soldiers = DataUtil.PareseArrayNode<IDCountData>(xml, "row");
                    break;
                case "Skills":
                    Skills = DataUtil.PareseArrayNode<SkillData>(xml, "row");
                    break;
                case "Equips":
                    DataUtil.PareseDicNode<EquipData>(xml, Equips, "row", "EquipType");
                    break;
                case "Money": Money = xml.Int32Value(); break;
                case "HeroIndex": HeroIndex = xml.Int32Value(); break;
                case "FormationName": FormationName = xml.StringValue(); break;
                case "Formations": Formations = DataUtil.PareseArrayNode<FormationData>(xml, "row"); break;
                // Values below 1 become 1, so once this element is read, the clamp in CurFormaton
                // always has a range of at least one formation.
                case "MaxFormationCount": MaxFormationCount = Mathf.Max(1, xml.Int32Value()); break;
                case "MaxSkillCount": MaxSkillCount = xml.Int32Value(); break;
                case "ArenaOrder": ArenaOrder = xml.Int32Value(); break;
                case "ArenaPrize": ArenaPrize = xml.Int32Value(); break;
            }
        }

        /// <summary>
        /// TryGetValue sets heroData to null on a miss, so a hero found in an earlier city cannot
        /// leak into the check for the next one. The search stops at the first city that holds the
        /// hero; if no city does, nothing is stored.
        /// </summary>
        public static void SoldierSave(int heroID) {
            HeroData heroData = null;
            foreach (var cityData in GameData.gameData.userData.Citys.Values) {
                cityData.Heros.TryGetValue(heroID, out heroData);
                if (heroData != null) {
                    // The copy has SoldierPosCount slots and holds the same IDCountData objects as
                    // Soldiers. Later edits to those objects therefore show in the snapshot, while
                    // later slot changes do not.
                    IDCountData[] arr = new IDCountData[heroData.SoldierPosCount];
                    for (int i = 0; i < heroData.Soldiers.Length; i++) {
                        arr[i] = heroData.Soldiers[i];
                    }
                    SoldierSaveDic[heroID] = arr;
                    break;
                }
            }
        }

        /// <summary>
        /// Snapshots every hero in every city and replaces existing entries by HeroID; entries for
        /// heroes no longer present stay in the table.
        /// </summary>
        public static void SoldierSaveAll() {
            foreach (var cityData in GameData.gameData.userData.Citys.Values) {
                foreach (var heroData in cityData.Heros.Values) {
                    if (heroData == null) continue;
                    IDCountData[] arr = new IDCountData[heroData.SoldierPosCount];
                    for (int i = 0; i < heroData.Soldiers.Length; i++) {
                        arr[i] = heroData.Soldiers[i];
                    }
                    SoldierSaveDic[heroData.HeroID] = arr;
                }
            }
        }

        /// <summary>
        /// Builds "ID,Count" pairs joined by "|". Entries matching removeResID are dropped, and
        /// addResID either raises an existing entry's Count or is appended as a new pair. Example:
        /// with entries ID 5 Count 10, a null slot, and ID 7 Count 3, adding 7 with count 2 and
        /// removing 5 gives "7,5"; adding 9 with count 4 and no removal gives "5,10|7,3|9,4".
        /// </summary>
        public string GetSoldierString(int addResID, int count, int removeResID = 0) {
            //避免自已添加之后又移除
            if (addResID != 0 && removeResID != 0 && addResID == removeResID) removeResID = 0;
            bool isCanAdd = false;
            List<string> strs = new List<string>();
            foreach (IDCountData idC in Soldiers) {//载入已有的兵种
                if (idC == null) continue;
                if (idC.ID != addResID && idC.ID != removeResID) {
                    strs.Add(idC.ID + "," + idC.Count);
                }
                else if (idC.ID == addResID) {
                    // An existing entry takes the added count even when count is zero or negative,
                    // because this branch has no sign check.
                    strs.Add(addResID + "," + (idC.Count + count));
                    isCanAdd = true;
                }
            }
            //添加新的
            if (!isCanAdd && addResID > 0 && count > 0) {
                // A new pair is appended only for a positive ID and a positive count, so adding ID
                // 0 or count 0 adds nothing.
                strs.Add(addResID + "," + count);
            }
            return string.Join("|", strs.ToArray());
        }

        /// <summary>
        /// Walks the slots the same way as GetSoldierString but emits "ID,Pos" pairs, and the added
        /// type gets the one-based position index + 1. Example: with entries ID 5 at Pos 1 and ID 7
        /// at Pos 2, adding 7 at index 2 gives "5,1|7,3".
        /// </summary>
        public string GetSoldierIndexString(int addResID, int index, int removeResID = 0) {
            //避免自已添加之后又移除
            if (addResID != 0 && removeResID != 0 && addResID == removeResID) removeResID = 0;
            bool isCanAdd = false;
            List<string> strs = new List<string>();
            foreach (IDCountData idC in Soldiers) {//载入已有的兵种
                if (idC == null) continue;
                if (idC.ID != addResID && idC.ID != removeResID) {
                    strs.Add(idC.ID + "," + idC.Pos);
                }
                else if (idC.ID == addResID) {
                    strs.Add(addResID + "," + (index + 1));
                    isCanAdd = true;
                }
            }
            //添加新的
            if (!isCanAdd && addResID > 0) {
                // Unlike the count version, this path has no check on index: any positive addResID
                // not already present is appended at index + 1.
                strs.Add(addResID + "," + (index + 1));
            }
            return string.Join("|", strs.ToArray());
        }

        public void UpdateFormationData(XElement xml) {
            // Calls the base Parse directly, so the Soldiers and Skills slotting done in this
            // class's Parse override does not run for this xml.
            base.Parse(xml);
        }
    }
}
