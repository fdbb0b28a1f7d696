/*
 * Holds one player's account, economy, guild, city, job, item, mail and task state, filled from an
 * XML element through the DataBase parsing hooks. Parse runs base.Parse and then turns GuildRight
 * into the two guild flags. ParseNode handles one child element per call: it matches the element
 * name and either sets a scalar field or refreshes a keyed dictionary through DataUtil. The city
 * nodes compare the city dictionaries before and after a refresh and report each affected city ID
 * to GameData.gameData.CityChanged. The query methods regroup jobs and equipment by city, type or
 * level, and CompareTo orders players online first, then by role name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Data.Classes;

namespace Data
{
    public class UserData : DataBase, IComparable<UserData>
    {
        public int NetSpeed;
        public int NetSpeedLevel;
        public int UserID;
        public string UserName;
        public int RoleID;
        public string RoleName;
        public string LastLoginIP;

        public int ActionValue;
        public int MaxActionValue;

        public int Money;
        public int Honor;
        public int Level;
        public string LevelName;
        public int Rep;

        public int MaxCityCount;
        /// <summary>
        /// Kept as the raw element text; nothing here converts it to a time.
        /// </summary>
        public string HeartTime;

        /// <summary>
        /// Last value assigned to curCityID; it may name a city no longer in Citys, which the
        /// getter covers.
        /// </summary>
        private int _curCityID;
        public int curCityID
        {
            get
            {
                // Falls back to MainCityID when the stored ID is not a key in Citys. Example:
                // stored 7, Citys keys {3, 5}, MainCityID 3 gives 3. MainCityID is returned as is
                // even if it is also missing, so callers that need an actual city object use
                // CurCity.
                return Citys.ContainsKey(_curCityID) ? _curCityID : MainCityID;
            }
            set
            {
                _curCityID = value;
            }
        }
        public int Point;
        public int MainCityID;
        /// <summary>
        /// Keyed by CityID when the Citys node is parsed; the change detection in ParseNode pairs
        /// these keys with each CityData.CityID.
        /// </summary>
        public Dictionary<int, CityData> Citys = new Dictionary<int, CityData>();
        /// <summary>
        /// Filled from the LossCitys node, keeping only rows whose OldRoleID equals this player's
        /// RoleID.
        /// </summary>
        public Dictionary<int, CityData> LostCitys = new Dictionary<int, CityData>();
        public int Race;
        public int GuildID;
        public string GuildName;
        public int GuildRight;
        /// <summary>
        /// Items, Techs, Mails and KillNpc are keyed by their rows' ID element, Equips by EquipID
        /// and CurTask by ResID.
        /// </summary>
        public Dictionary<int, IDCountData> Items = new Dictionary<int, IDCountData>();
        public Dictionary<int, IDLevelData> Techs = new Dictionary<int, IDLevelData>();
        public Dictionary<int, JobData> BuildJobs = new Dictionary<int, JobData>();
        public Dictionary<int, JobData> SoldierJobs = new Dictionary<int, JobData>();
        public Dictionary<int, JobData> TechJobs = new Dictionary<int, JobData>();
        public Dictionary<int, MailData> Mails = new Dictionary<int, MailData>();
        public Dictionary<int, EquipData> Equips = new Dictionary<int, EquipData>();
        public int MaxEquipCount;

        /// <summary>
        /// Starts as an empty array rather than null, and a WarHint node replaces the whole array.
        /// </summary>
        public HeroData[] WarHint = new HeroData[0];
        public Dictionary<int, IDValueData> KillNpc = new Dictionary<int, IDValueData>();
        public int CurNewerTask;
        public TaskData.StatusType NewerTaskStatus;
        public Dictionary<int, TaskData> CurTask = new Dictionary<int, TaskData>();
        /// <summary>
        /// 玩家的账号识别
        /// </summary>
        public string FacebookID;
        public string GameCenterID;
        public string TwitterID;

        /// <summary>
        /// Keyed by each friend's RoleID.
        /// </summary>
        public Dictionary<int , UserData> Friends = new Dictionary<int, UserData>();

        public bool Online;
        public int ArenaTimes;

        public UserData()
        {
        }

        public UserData(XElement xml)
            : base(xml)
        { 
        }

        /// <summary>
        /// Because curCityID already falls back to MainCityID, this lookup fails only when
        /// MainCityID is also missing. It then yields whichever entry Citys enumerates first, or
        /// the default value when Citys is empty.
        /// </summary>
        public CityData CurCity
        {
            get
            {
                CityData cd;
                if (Citys.TryGetValue(curCityID, out cd))
                {
                    return cd;
                }
                return Citys.Values.FirstOrDefault();
            }
        }

        /// <summary>
        /// Same fallback as CurCity but starting from MainCityID; a MainCityID that is not in Citys
        /// yields whichever city enumerates first.
        /// </summary>
        public CityData MainCity
        {
            get
            {
                CityData cd;
                if (Citys.TryGetValue(MainCityID, out cd))
                {
                    return cd;
                }
                return Citys.Values.FirstOrDefault();
            }
        }

        /// <summary>
        /// Derived in Parse from GuildRight, not read from XML directly.
        /// </summary>
        public bool isGuildAdmin;
        public bool isGuildMaster;
        public override void Parse(XElement xml)
        {
            // The flags are set after base.Parse returns, using whatever GuildRight holds at that
            // point.
            base.Parse(xml);
            // 3 sets both flags and 2 sets only isGuildAdmin; 0, 1 or any other value clears both,
            // so a GuildRight left at 0 reads as no guild rights.
            switch (GuildRight)
            {
                case 3:
                    isGuildAdmin = true;
                    isGuildMaster = true;
                    break;
                case 2:
                    isGuildAdmin = true;
                    isGuildMaster = false;
                    break;
                default:
                    isGuildAdmin = false;
                    isGuildMaster = false;
                    break;
            }
        }

        public override void ParseNode(XElement xml)
        {
            // Element names are matched exactly; a name with no case here is ignored and leaves
            // every field unchanged.
            switch (xml.Name.ToString())
            {
                case "Online":
                    Online = (xml.BooleanValue());
                    break;
                case "Friends":
                    DataUtil.PareseDicNode(xml, Friends, "row", "RoleID");
                    break;
                case "SNS":
                    // Only the three known IDs are read; other children of SNS are skipped, and an
                    // ID absent from the node keeps its previous value.
                    foreach (var i in xml.Elements())
                    {
                        switch (i.Name.ToString())
                        {
                            case "FacebookID":
                                FacebookID = (i.StringValue());
                                break;
                            case "GameCenterID":
                                GameCenterID = (i.StringValue());
                                break;
                            case "TwitterID":
                                TwitterID = (i.StringValue());
                                break;
                        }
                    }
                    break;
                case "Level":
                    Level = (xml.Int32Value());
                    break;
                case "LevelName":
                    LevelName = (xml.StringValue());
                    break;
                case "Money":
                    Money = (xml.Int32Value());
                    break;
                case "ActionValue":
                    ActionValue = (xml.Int32Value());
                    break;
                case "MaxActionValue":
                    MaxActionValue = (xml.Int32Value());
                    break;
                case "Honor":
                    Honor = (xml.Int32Value());
                    break;
                case "Rep":
                    Rep = (xml.Int32Value());
                    break;
                case "UserID":
                    UserID = (xml.Int32Value());
                    break;
                case "UserName":
                    UserName = (xml.StringValue());
                    break;
                case "RoleID":
                    RoleID = (xml.Int32Value());
                    break;
                case "RoleName":
                    RoleName = (xml.StringValue());
                    break;
                case "LastLoginIP":
                    LastLoginIP = (xml.StringValue());
                    break;
				case "HeartTime":
                    HeartTime = (xml.StringValue());
                    break;
                case "Point":
                    Point = (xml.Int32Value());
                    break;
                case "MainCityID":
                    MainCityID = (xml.Int32Value());
                    break;
                case "MaxCityCount":
                    MaxCityCount = (xml.Int32Value());
                    break;
                // The Class element feeds Race.
                case "Class":
                    Race = (xml.Int32Value());
                    break;
                case "GuildID":
                    GuildID = (xml.Int32Value());
                    break;
                case "GuildName":
                    GuildName = (xml.StringValue());
                    break;
                case "GuildRight":
                    GuildRight = (xml.Int32Value());
                    break;
                case "Citys":
                    // Snapshot of CityID to OldRoleID taken before the refresh, so changes can be
                    // detected afterwards.
                    Dictionary<int, int> oldCity = new Dictionary<int, int>();
                    foreach (var item in Citys.Values)
                    {
                        oldCity.Add(item.CityID, item.OldRoleID);
                    }
                    // The Citys dictionary is passed in to be refreshed from the City elements,
                    // keyed by CityID.
                    DataUtil.PareseDicNode(xml, Citys, "City", "CityID");
                    foreach (var item in oldCity)
                    {
                        // A city held before is reported when it is no longer a key after the
                        // refresh or when its OldRoleID differs. Example: before {4: 10} and after
                        // {4: 12} reports city 4.
                        if (!Citys.ContainsKey(item.Key) || Citys[item.Key].OldRoleID != item.Value)
                        {
                            GameData.gameData.CityChanged(item.Key);
                        }
                    }
                    // This pass reports cities that appear only after the refresh. The two passes
                    // cover disjoint IDs, so each city is reported at most once per refresh.
                    foreach (var item in Citys.Keys)
                    {
                        if (!oldCity.ContainsKey(item))
                        {
                            GameData.gameData.CityChanged(item);
                        }
                    }
                    break;
                case "LossCitys":
                    // For lost cities only removals are reported: an ID present before the refresh
                    // and absent after it.
                    HashSet<int> oldLostCity = new HashSet<int>(LostCitys.Keys);
                    // The filter compares against the RoleID already set on this object, so it
                    // depends on the RoleID element having been parsed before LossCitys.
                    DataUtil.PareseDicNode(xml, LostCitys, "row", i => i.ElementOrDefault("OldRoleID").Int32Value() == RoleID, "CityID");
                    foreach (var item in oldLostCity)
                    {
                        if (!LostCitys.ContainsKey(item))
                        {
                            GameData.gameData.CityChanged(item);
                        }
                    }
                    break;
                case "Items":
                    DataUtil.PareseDicNode(xml, Items, "row", "ID");
                    break;
                case "Techs":
                    DataUtil.PareseDicNode(xml, Techs, "row", "ID");
                    break;
                case "Jobs":
                    // The same rows are read three times, and each pass keeps the rows whose Type
                    // text equals one JobType name. A row with any other Type lands in none of the
                    // three dictionaries.
                    DataUtil.PareseDicNode(xml, SoldierJobs, "row", i => i.Element("Type").StringValue() == JobData.JobType.Soldier.ToString(), "JobID");
                    DataUtil.PareseDicNode(xml, BuildJobs, "row", i => i.Element("Type").StringValue() == JobData.JobType.Build.ToString(), "JobID");
                    DataUtil.PareseDicNode(xml, TechJobs, "row", i => i.Element("Type").StringValue() == JobData.JobType.Tech.ToString(), "JobID");
                    break;
                case "Mail":
                    DataUtil.PareseDicNode(xml, Mails, "row", "ID");
                    break;
                case "Equips":
                    DataUtil.PareseDicNode(xml, Equips, "row", "EquipID");
                    break;
                case "MaxEquipCount":
                    MaxEquipCount = (xml.Int32Value());
                    break;
                case "WarHint":
                    // Replaced wholesale, whereas the dictionaries are passed in to be refreshed.
                    WarHint = DataUtil.PareseArrayNode<HeroData>(xml, "row");
                    break;
                case "KillNpc":
                    DataUtil.PareseDicNode(xml, KillNpc, "row", "ID");
                    break;
                case "CurNewerTask":
                    CurNewerTask = (xml.Int32Value());
                    break;
                case "NewerTaskStatus":
                    try
                    {
                        NewerTaskStatus = (TaskData.StatusType)
                               Enum.Parse(typeof(TaskData.StatusType), xml.StringValue());
                    }
                    catch (Exception) { }
                    break;
                case "CurTask":
                    DataUtil.PareseDicNode(xml, CurTask, "row", "ResID");
                    break;
                case "ArenaTimes":
                    ArenaTimes = (xml.Int32Value());
                    break;
            }
        }

        /// <summary>
        /// 获取可升级建筑
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, JobData> getBuildJobs()
        {
            // Returns the live dictionary itself, so a caller's changes alter this player's
            // BuildJobs.
            return this.BuildJobs;
        }

        /// <summary>
        /// 获取可升级建筑
        /// </summary>
        /// <param name="cityID"></param>
        /// <returns></returns>
        public Dictionary<int, JobData> getBuildJobs(int cityID)
        {
            // Builds a new dictionary re-keyed by BuildID; Add throws if two jobs in the same city
            // share a BuildID.
            Dictionary<int, JobData> d = new Dictionary<int, JobData>();
            foreach (var item in this.BuildJobs)
            {
                if (item.Value.CityID == cityID)
                {
                    d.Add(item.Value.BuildID, item.Value);
                }
            }
            return d;
        }

        /// <summary>
        /// 获取可培养士兵
        /// </summary>
        /// <param name="cityID"></param>
        /// <returns></returns>
        public Dictionary<int, JobData> getSoldierJobs(int cityID)
        {
            // Re-keys by ResID for the given city; as with build jobs, a duplicate ResID within
            // one city makes Add throw.
            Dictionary<int, JobData> d = new Dictionary<int, JobData>();
            foreach (var item in this.SoldierJobs)
            {
                if (item.Value.CityID == cityID)
                {
                    d.Add(item.Value.ResID, item.Value);
                }
            }
            return d;
        }

        /// <summary>
        /// 获取装备列表
        /// </summary>
        /// <param name="type"></param>
        /// <param name="level"></param>
        /// <returns></returns>
        public List<EquipData> getPackEquipList(EquipData.EquipType type = EquipData.EquipType.NONE, int level = int.MaxValue)
        {
            // Returns only equipment with HeroID 0 whose HeroLevel does not exceed level, and the
            // default int.MaxValue admits any HeroLevel. The type filter applies only when the
            // enum's underlying value is above 0. Example: a type of value 0 with level 10 returns
            // every item with HeroID 0 and HeroLevel at most 10.
            return type > 0 ? this.Equips.Values.Where(i => i.HeroID == 0 && i.equipType == type && i.HeroLevel <= level).ToList()
                : this.Equips.Values.Where(i => i.HeroID == 0 && i.HeroLevel <= level).ToList();
        }

        public int CompareTo(UserData other)
        {
            // Online players sort before offline ones; within the same state, string.Compare
            // orders by RoleName, culture-sensitive, with a null name first. Example: online "Zed"
            // precedes offline "Amy".
            return this.Online != other.Online ? this.Online ? -1 : 1 : string.Compare(this.RoleName, other.RoleName);
        }
    }
}
