/*
 * Defines a skill type and its per-level numbers, read from XML. ParseNode fills the top-level
 * fields and builds lvDatas from the LVs element, with each LVData parsing its own child elements.
 * GetDesc turns the shared Desc template into level-specific text by substituting that level's
 * numbers, then caches the result on the level entry. GetCost reads a level's cost directly.
 */
using System;
using System.Xml.Linq;

namespace Data.Classes
{
    /// <summary>
    /// 技能资源数据
    /// </summary>
    public class SkillResData : DataBase
    {
        /// <summary>
        /// 资源唯一标识
        /// </summary>
        public int ID;
        /// <summary>
        /// 资源名字
        /// </summary>
        public string Name;
        /// <summary>
        /// 所属类型
        /// </summary>
        public int Class;
        /// <summary>
        /// 描述
        /// </summary>
        private string Desc;
        /// <summary>
        /// 资源冷却时间
        /// </summary>
        public int Cooldown;
        /// <summary>
        /// 资源开始冷却时间
        /// </summary>
        public int StartCooldown;
        public int StartTime;
        public int EndTime;
        public int IntervalTime;
        /// <summary>
        /// 每级数据
        /// </summary>
        public LVData[] lvDatas;

        public class LVData : DataBase
        {
            public int Cost;
            public int Count;
            /// <summary>
            /// 作用半径
            /// </summary>
            public int Radius;
            /// <summary>
            /// 伤害值
            /// </summary>
            public int Damage;
            /// <summary>
            /// 增益效果
            /// </summary>
            public float Rate;
            /// <summary>
            /// 持续时间
            /// </summary>
            public int Last;
            /// <summary>
            /// Not parsed from XML; GetDesc fills it with the formatted text the first time that
            /// level is described.
            /// </summary>
            public string Desc;
            public int HP;

            public LVData() : base() { }
            public override void ParseNode(System.Xml.Linq.XElement xml)
            {
                switch (xml.Name.ToString())
                {
                    case "Cost":
                        Cost = xml.Int32Value();
                        break;
                    case "Count":
                        Count = xml.Int32Value();
                        break;
                    case "Radius":
                        // Stored as the XML value divided by 3 with integer division, so 10
                        // becomes 3 and 2 becomes 0. The {Radius} placeholder shows this divided
                        // value.
                        Radius = xml.Int32Value() / 3;
                        break;
                    case "Damage":
                        Damage = xml.Int32Value();
                        break;
                    case "Rate":
                        Rate = xml.SingleValue();
                        break;
                    case "Last":
                        Last = xml.Int32Value();
                        break;
                    case "HP":
                        HP = xml.Int32Value();
                        break;
                }
            }
        }

        public SkillResData() : base() { }
        public SkillResData(XElement xml) : base(xml) { }


        public override void ParseNode(System.Xml.Linq.XElement xml)
        {
            switch (xml.Name.ToString())
            {
                case "ID":
                    ID = xml.Int32Value();
                    break;
                case "Class":
                    Class = xml.Int32Value();
                    break;
                case "Cooldown":
                    Cooldown = xml.Int32Value();
                    break;
                case "StartCooldown":
                    StartCooldown = xml.Int32Value();
                    break;
                case "Name":
                    Name = xml.StringValue();
                    break;
                case "Desc":
                    Desc = xml.StringValue();
                    break;
                case "LVs":
                    // Each child of LVs becomes one LVData in document order, and the lv argument
                    // of GetCost and GetDesc indexes this array from 0.
                    lvDatas = DataUtil.PareseArrayNode<LVData>(xml, string.Empty);
                    break;
                case "StartTime":
                    StartTime = xml.Int32Value();
                    break;
                case "EndTime":
                    EndTime = xml.Int32Value();
                    break;
                case "IntervalTime":
                    IntervalTime = xml.Int32Value();
                    break;
            }
        }

        /// <summary>
        /// Does no range check, so lv must be a valid index into an lvDatas that has been parsed.
        /// </summary>
        public int GetCost(int lv)
        {
            return lvDatas[lv].Cost;
        }

        public string GetDesc(int lv)
        {
            // Returns an empty string instead of failing when levels are missing or lv is out of
            // range.
            if (lvDatas == null|| lv<0 ||lv >= lvDatas.Length)
            {
                return string.Empty;
            }
            // Formats each level only once; later calls return the cached text, so later changes
            // to the template do not appear for levels already described.
            if (string.IsNullOrEmpty(lvDatas[lv].Desc))
            {
                lvDatas[lv].Desc = this.Desc;
                lvDatas[lv].Desc = lvDatas[lv].Desc.Replace("{Radius}", lvDatas[lv].Radius.ToString());
                lvDatas[lv].Desc = lvDatas[lv].Desc.Replace("{Damage}", lvDatas[lv].Damage.ToString());
                lvDatas[lv].Desc = lvDatas[lv].Desc.Replace("{Count}", lvDatas[lv].Count.ToString());
                lvDatas[lv].Desc = lvDatas[lv].Desc.Replace("{Last}", lvDatas[lv].Last.ToString());
                // Rate is shown as a percentage, so 0.5 becomes "50".
                lvDatas[lv].Desc = lvDatas[lv].Desc.Replace("{Rate}", (lvDatas[lv].Rate * 100).ToString());
                lvDatas[lv].Desc = lvDatas[lv].Desc.Replace("{HP}", lvDatas[lv].HP.ToString());
            }
            return lvDatas[lv].Desc;
        }

    }
}
