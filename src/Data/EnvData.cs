/*
 * Holds the game's environment configuration, which is read from XML. Small tables are parsed as
 * soon as their nodes arrive. Five large tables (build, equip, tech, soldier, task) are kept as
 * Base64 text of XML and decoded only when needed. Each of those tables has a property that
 * decodes it on first access, under a lock on its dictionary. After Parse, a low-priority
 * background thread walks the same five tables to decode them ahead of use. Whichever gets to a
 * table first decodes it and clears its raw string, so the other only returns the dictionary. A
 * static handler on GameData.OnGameDataCreate aborts any worker still running.
 */
namespace Data
{
    using Data.Classes;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Xml.Linq;
    using UnityEngine;

    /// <summary>
    /// Unit and skill tables come from bundled Unity text resources. Everything else comes from the
    /// XML handed to the constructor or to Parse.
    /// </summary>
    public class EnvData : DataBase
    {
        /// <summary>
        /// Static, so there is one worker for all instances. A Parse call on any EnvData aborts the
        /// worker started by an earlier call, even one started for another instance.
        /// </summary>
        private static Thread background;
        public Dictionary<int, BuildResData> _BuildRes = new Dictionary<int, BuildResData>();
        public Dictionary<int, EquipData> _EquipRes = new Dictionary<int, EquipData>();
        /// <summary>
        /// Each raw field is non-null only while its table is still undecoded; it is set back to
        /// null after a successful decode. Reads and writes happen under the lock on the matching
        /// dictionary field.
        /// </summary>
        private string _BuildResRawData;
        private string _EquipResRawData;
        private string _SoldierResRawData;
        private string _TaskResRawData;
        private string _TechResRawData;
        /// <summary>
        /// Starts as an empty array, so readers never see null, and is replaced whole when a
        /// RoleStageRes node is parsed.
        /// </summary>
        public StageResData[] RoleStageRes = new StageResData[0];
        public Dictionary<int, TaskResData> _TaskRes = new Dictionary<int, TaskResData>();
        public Dictionary<int, TechResData> _TechRes = new Dictionary<int, TechResData>();
        public Dictionary<int, SoldierResData> _SoldierRes = new Dictionary<int, SoldierResData>();
        public Dictionary<int, ItemResData> ItemRes = new Dictionary<int, ItemResData>();
        public string Ver = string.Empty;

        public Dictionary<int, TutorialResData> EnvTutorials = new Dictionary<int, TutorialResData>();
        public Dictionary<int, UserEventResData> EnvUserEvent = new Dictionary<int, UserEventResData>();
        /// <summary>
        /// Stays null until a "Params" node has been parsed.
        /// </summary>
        public ParamDatas Params;
        /// <summary>
        /// Keyed by each row's FuncID. When two rows share an ID, the later row replaces the
        /// earlier one.
        /// </summary>
        public Dictionary<PointFuncData.FuncIDs, PointFuncData> PointFuncs = new Dictionary<PointFuncData.FuncIDs, PointFuncData>();

        public Dictionary<int, SkillResData> SkillRes = new Dictionary<int, SkillResData>();

        public Dictionary<int, UnitData> UnitRes = new Dictionary<int, UnitData>();

        /// <summary>
        /// A static constructor runs once per app domain, so the handler is registered only once,
        /// however many EnvData objects are built.
        /// </summary>
        static EnvData()
        {
            GameData.OnGameDataCreate += new GlobalEventHandler(GameData_OnGameDataCreate);
        }

        public EnvData(XElement env)
            : base(env)
        {
            // The base constructor runs before this body. If no resource of that name exists,
            // Resources.Load returns null, and reading .text from it throws a
            // NullReferenceException, so construction fails.
            DataUtil.PareseDicNode<UnitData>(XElement.Parse(((TextAsset)Resources.Load("Units")).text.Trim()), this.UnitRes, "Unit", "ID");
            DataUtil.PareseDicNode<SkillResData>(XElement.Parse(((TextAsset)Resources.Load("Skills")).text.Trim()), this.SkillRes, "Skill", "ID");
        }


        /// <summary>
        /// Decodes on demand: Base64 text becomes UTF-8 bytes, then an XML string, then an element.
        /// Its "row" children go into _BuildRes, keyed by their "ResID" attribute. Later calls just
        /// return the dictionary.
        /// </summary>
        public Dictionary<int, BuildResData> BuildRes
        {
            get
            {
                // The same lock guards this table in ParseNode and on the background thread. A
                // caller that arrives while the worker is decoding this table blocks until the
                // decode ends and then finds the raw string already cleared.
                lock (this._BuildRes)
                {
                    if (this._BuildResRawData != null)
                    {
                        DataUtil.PareseDicNode<BuildResData>(XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(this._BuildResRawData))), this._BuildRes, "row", "ResID");
                        // Cleared only after the parse succeeds. If decoding throws, the raw
                        // string stays set and the next access tries again.
                        this._BuildResRawData = null;
                    }
                    return this._BuildRes;
                }
            }
        }

        /// <summary>
        /// Same lazy pattern as BuildRes, for the equipment table.
        /// </summary>
        public Dictionary<int, EquipData> EquipRes
        {
            get
            {
                lock (this._EquipRes)
                {
                    if (this._EquipResRawData != null)
                    {
                        DataUtil.PareseDicNode<EquipData>(XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(this._EquipResRawData))), this._EquipRes, "row", "ResID");
                        this._EquipResRawData = null;
                    }
                    return this._EquipRes;
                }
            }
        }

        /// <summary>
        /// Same lazy pattern as BuildRes, for the tech table.
        /// </summary>
        public Dictionary<int, TechResData> TechRes
        {
            get
            {
                lock (this._TechRes)
                {
                    if (this._TechResRawData != null)
                    {
                        DataUtil.PareseDicNode<TechResData>(XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(this._TechResRawData))), this._TechRes, "row", "ResID");
                        this._TechResRawData = null;
                    }
                    return this._TechRes;
                }
            }
        }

        /// <summary>
        /// Same lazy pattern as BuildRes, for the soldier table.
        /// </summary>
        public Dictionary<int, SoldierResData> SoldierRes
        {
            get
            {
                lock (this._SoldierRes)
                {
                    if (this._SoldierResRawData != null)
                    {
                        DataUtil.PareseDicNode<SoldierResData>(XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(this._SoldierResRawData))), this._SoldierRes, "row", "ResID");
                        this._SoldierResRawData = null;
                    }
                    return this._SoldierRes;
                }
            }
        }

        /// <summary>
        /// Same lazy pattern as BuildRes, for the task table.
        /// </summary>
        public Dictionary<int, TaskResData> TaskRes
        {
            get
            {
                lock (this._TaskRes)
                {
                    if (this._TaskResRawData != null)
                    {
                        DataUtil.PareseDicNode<TaskResData>(XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(this._TaskResRawData))), this._TaskRes, "row", "ResID");
                        this._TaskResRawData = null;
                    }
                    return this._TaskRes;
                }
            }
        }

        /// <summary>
        /// Runs when GameData raises OnGameDataCreate. It stops any pre-decoding still running. A
        /// table whose decode was cut short keeps its raw string, so its property can still decode
        /// it later.
        /// </summary>
        private static void GameData_OnGameDataCreate()
        {
            if (background != null)
            {
                background.Abort();
                background = null;
            }

        }

        /// <summary>
        /// Fills in fields through the base class and then starts pre-decoding. base.Parse runs
        /// first, so any raw strings it stores are in place before the worker checks them.
        /// </summary>
        public override void Parse(XElement xml)
        {
            base.Parse(xml);
            // Only one worker is kept. A previous one is aborted before the new thread is created.
            if (background != null)
            {
                background.Abort();
                background = null;
            }

            // The delegate takes an object, but Start() is called without an argument, and the
            // parameter is never read. The tables are handled one by one, each under its own lock,
            // in this order: build, soldier, tech, equip, task. Until the worker reaches a table,
            // a property read decodes that table on the calling thread.
            background = new Thread(delegate(object i)
                {
                    lock (this._BuildRes)
                    {
                        if (this._BuildResRawData != null)
                        {
                            DataUtil.PareseDicNode<BuildResData>(XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(this._BuildResRawData))), this._BuildRes, "row", "ResID");
                            this._BuildResRawData = null;
                        }
                    }
                    lock (this._SoldierRes)
                    {
                        if (this._SoldierResRawData != null)
                        {
                            DataUtil.PareseDicNode<SoldierResData>(XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(this._SoldierResRawData))), this._SoldierRes, "row", "ResID");
                            this._SoldierResRawData = null;
                        }
                    }
                    lock (this._TechRes)
                    {
                        if (this._TechResRawData != null)
                        {
                            DataUtil.PareseDicNode<TechResData>(XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(this._TechResRawData))), this._TechRes, "row", "ResID");
                            this._TechResRawData = null;
                        }
                    }
                    lock (this._EquipRes)
                    {
                        if (this._EquipResRawData != null)
                        {
                            DataUtil.PareseDicNode<EquipData>(XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(this._EquipResRawData))), this._EquipRes, "row", "ResID");
                            this._EquipResRawData = null;
                        }
                    }
                    lock (this._TaskRes)
                    {
                        if (this._TaskResRawData != null)
                        {
                            DataUtil.PareseDicNode<TaskResData>(XElement.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(this._TaskResRawData))), this._TaskRes, "row", "ResID");
                            this._TaskResRawData = null;
                        }
                    }
                    background = null;
                });
            // Below-normal priority keeps the decoding from competing evenly with the threads that
            // need the data now.
            background.Priority = ThreadPriority.BelowNormal;
            background.Start();
        }

        /// <summary>
        /// Dispatches on the child element's name and ignores names it does not list. The five lazy
        /// tables only store their text here, under their locks, so a decode in progress never sees
        /// the string swapped mid-read.
        /// </summary>
        public override void ParseNode(XElement xml)
        {
            string str;
            switch ((str = xml.Name.ToString()))
            {
                case "Ver":
                    this.Ver = xml.StringValue();
                    return;
                case "BuildRes":
                    lock (this._BuildRes)
                    {
                        this._BuildResRawData = xml.StringValue();
                    }
                    return;
                case "Params":
                    this.Params = new ParamDatas(xml);
                    return;
                case "ItemRes":
                    // Items, stages, point functions, user events and tutorials are parsed right
                    // away, with no lazy step.
                    DataUtil.PareseDicNode<ItemResData>(xml, this.ItemRes, "row", "ResID");
                    return;
                case "TechRes":
                    lock (this._TechRes)
                    {
                        this._TechResRawData = xml.StringValue();
                    }
                    return;
                case "SoldierRes":
                    lock (this._SoldierRes)
                    {
                        this._SoldierResRawData = xml.StringValue();
                    }
                    return;
                case "EquipRes":
                    lock (this._EquipRes)
                    {
                        this._EquipResRawData = xml.StringValue();
                    }
                    return;
                case "TaskRes":
                    lock (this._TaskRes)
                    {
                        _TaskResRawData = xml.StringValue();
                    }
                    return;
                case "RoleStageRes":
                    // Replaces the whole array. An empty node would leave whatever the parser
                    // returns for no rows.
                    this.RoleStageRes = DataUtil.PareseArrayNode<StageResData>(xml, "row");
                    return;
                case "PointFunc":
                    // Copies rows into the dictionary by FuncID, so IDs missing from a later node
                    // keep their earlier entries.
                    foreach (PointFuncData data in DataUtil.PareseArrayNode<PointFuncData>(xml, "row"))
                    {
                        this.PointFuncs[data.FuncID] = data;
                    }
                    return;
                case "EnvUserEvent":
                    // This table is keyed by "EventID". The other row tables here use "ResID".
                    DataUtil.PareseDicNode<UserEventResData>(xml, this.EnvUserEvent, "row", "EventID");
                    return;
                case "EnvTutorials":
                    DataUtil.PareseDicNode<TutorialResData>(xml, this.EnvTutorials, "row", "ResID");
                    return;
            }
        }

        /// <summary>
        /// Holds tuning values sent as key/value rows. Each child carries a Key element and a Value
        /// element, and each key sets one field.
        /// </summary>
        public class ParamDatas : DataBase
        {
            public int ClientHeartTime;
            public float Base_HeroWorldSpeed;
            public float Base_HeroInMapSpeed;
            public int Base_HeroInMapTime;
            public int Base_HeroWorldTime;
            public int WarCalcTimeLong;
            public int Base_ResCollectTime;
            public int Action_AttackCity;
            public int Action_CaptureCity;
            public int Action_HeroSend;
            public int Action_ResTrans;
            public int Action_HelpAgainst;
            public int DailySharePoint;
            public int DailyShareGap;
            public bool OpenDailyShare;
            public bool OpenKeepShare;
            public bool OpenArena;
            /// <summary>
            /// Defaults to 1. Parsed values below 1 are raised to 1.
            /// </summary>
            public float AddPointRate = 1f;
            /// <summary>
            /// Keeps 10 when no PlanetTime row is present.
            /// </summary>
            public int PlanetTime = 10;
            /// <summary>
            /// Null until a ForbidChar row is parsed. The pattern is compiled to match
            /// case-insensitively.
            /// </summary>
            public Regex ForbidChar;
            
            public ParamDatas(XElement xml)
                : base(xml)
            {

            }

            public override void ParseNode(XElement xml)
            {
                string str;
                // Rows whose key is not listed are ignored, so their fields keep their defaults:
                // 0, false, null, or the initialisers above.
                switch ((str = xml.ElementOrDefault("Key").StringValue()))
                {
                    case "ClientHeartTime":
                        this.ClientHeartTime = xml.Element("Value").Int32Value();
                        break;
                    case "Base_HeroWorldSpeed":
                        this.Base_HeroWorldSpeed = xml.Element("Value").SingleValue();
                        break;
                    case "Base_HeroInMapSpeed":
                        this.Base_HeroInMapSpeed = xml.Element("Value").SingleValue();
                        break;
                    case "Base_HeroInMapTime":
                        this.Base_HeroInMapTime = xml.Element("Value").Int32Value();
                        break;
                    case "Base_HeroWorldTime":
                        this.Base_HeroWorldTime = xml.Element("Value").Int32Value();
                        break;
                    case "WarCalcTimeLong":
                        this.WarCalcTimeLong = xml.Element("Value").Int32Value();
                        break;
                    case "Base_ResCollectTime":
                        this.Base_ResCollectTime = xml.Element("Value").Int32Value();
                        break;
                    case "Action_AttackCity":
                        this.Action_AttackCity = xml.Element("Value").Int32Value();
                        break;
                    case "Action_CaptureCity":
                        this.Action_CaptureCity = xml.Element("Value").Int32Value();
                        break;
                    case "Action_HeroSend":
                        this.Action_HeroSend = xml.Element("Value").Int32Value();
                        break;
                    case "Action_ResTrans":
                        this.Action_ResTrans = xml.Element("Value").Int32Value();
                        break;
                    case "Action_HelpAgainst":
                        this.Action_HelpAgainst = xml.Element("Value").Int32Value();
                        break;
                    case "ForbidChar":
                        this.ForbidChar = new Regex(xml.Element("Value").StringValue(), RegexOptions.IgnoreCase);
                        break;
                    case "DailySharePoint":
                        this.DailySharePoint = xml.Element("Value").Int32Value();
                        break;
                    case "DailyShareGap":
                        this.DailyShareGap = xml.Element("Value").Int32Value();
                        break;
                    case "OpenDailyShare":
                        this.OpenDailyShare = xml.Element("Value").BooleanValue();
                        break;
                    case "OpenKeepShare":
                        this.OpenKeepShare = xml.Element("Value").BooleanValue();
                        break;
                    case "PlanetTime":
                        this.PlanetTime = xml.Element("Value").Int32Value();
                        break;
                    case "AddPointRate":
                        this.AddPointRate = xml.Element("Value").SingleValue();
                        // For example, 0.5 becomes 1, while 1.5 stays 1.5.
                        if (AddPointRate < 1)
                        {
                            AddPointRate = 1;
                        }
                        break;

                    case "OpenArena":
                        // Writes the whole row to the Unity log before the value is read.
                        Debug.Log(xml.ToString());
                        this.OpenArena = xml.Element("Value").BooleanValue();
                        break;
                }
            }
        }
    }
}
