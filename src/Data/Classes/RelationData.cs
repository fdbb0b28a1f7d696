/*
 * Describes the requirements and effects of one level: upgrade time, costs in money, honor,
 * resources and items, required building and tech levels, and ability bonuses. ParseNode reads the
 * top-level elements and descends one level into Sub and Check to dispatch on their children. The
 * whole Able element is handed to the nested AbleDatas parser. Collections start empty, so an
 * absent section reads as no requirement. A present array section replaces its array, while
 * Resource rows are added into the existing dictionary.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Data.Classes
{
    /// <summary>
    /// 等级数据
    /// </summary>
    public class RelationData : DataBase
    {
        /// <summary>
        /// 等级
        /// </summary>
        public int Level;
        /// <summary>
        /// 升级耗时
        /// </summary>
        public int UpTime;
        /// <summary>
        /// 消耗－－费用
        /// </summary>
        public int SubMoney;
        /// <summary>
        /// 消耗－－荣誉
        /// </summary>
        public int SubHonor;

        /// <summary>
        /// 消耗－－资源
        ///   key 资源ID
        /// </summary>
        public Dictionary<int, IDCountData> SubResource = new Dictionary<int, IDCountData>();

        /// <summary>
        /// 消耗－－道具
        /// </summary>
        public IDCountData[] SubItem = new IDCountData[] { };

        /// <summary>
        /// 依赖－－建筑
        /// </summary>
        public IDLevelData[] CheckBuild = new IDLevelData[] { };

        /// <summary>
        /// 依赖－－科技
        /// </summary>
        public IDLevelData[] CheckTech = new IDLevelData[] { };


        /// <summary>
        /// 能力加成
        /// </summary>
        public AbleDatas Able = new AbleDatas();

        /// <summary>
        /// Bonus values are read as floats from elements with the same name. Unlisted element names
        /// are ignored, and any value that is not present stays 0.
        /// </summary>
        public class AbleDatas : DataBase
        {
            public float ar_TankSoliderResLoss;
            public float ar_FootSoliderResLoss;
            public float ar_AirSoliderResLoss;

            public float ar_FootSoliderTime;
            public float ar_TankSoliderTime;
            public float ar_AirSoliderTime;
            public float ar_SoliderTime;

            /// <summary>
            /// Starts as an empty string and stays so when no Desc element is present.
            /// </summary>
            public string Desc = string.Empty;
            public AbleDatas() : base() { }
            public AbleDatas(XElement xml) : base(xml) { }
            public override void ParseNode(System.Xml.Linq.XElement xml)
            {
                switch (xml.Name.ToString())
                {
                    case "ar_TankSoliderResLoss":
                        ar_TankSoliderResLoss = xml.SingleValue();
                        break;
                    case "ar_FootSoliderResLoss":
                        ar_FootSoliderResLoss = xml.SingleValue();
                        break;
                    case "ar_AirSoliderResLoss":
                        ar_AirSoliderResLoss = xml.SingleValue();
                        break;
                    case "ar_AirSoliderTime":
                        ar_AirSoliderTime = xml.SingleValue();
                        break;
                    case "ar_TankSoliderTime":
                        ar_TankSoliderTime = xml.SingleValue();
                        break;
                    case "ar_FootSoliderTime":
                        ar_FootSoliderTime = xml.SingleValue();
                        break;
                    case "ar_SoliderTime":
                        ar_SoliderTime = xml.SingleValue();
                        break;
                    case "Desc":
                        Desc = xml.StringValue().ToNormal();
                        break;
                    default:
                        break;
                }
            }
        }

        public RelationData() : base() { }
        public RelationData(XElement xml) : base(xml) { }

        public override void ParseNode(System.Xml.Linq.XElement xml)
        {
            switch (xml.Name.ToString())
            {
                case "Level":
                    Level = xml.Int32Value();
                    break;
                // The XML element is named Time, but its value is stored in UpTime.
                case "Time":
                    UpTime = xml.Int32Value();
                    break;

                case "Sub":
                    // Children are read in document order. If one appears twice, the later Money
                    // or Honor value wins and a later FuncItem list replaces the earlier one.
                    foreach (var inNode in xml.Elements())
                    {
                        switch (inNode.Name.ToString())
                        {
                            case "Money":
                                this.SubMoney = inNode.Int32Value();
                                break;
                            case "Honor":
                                this.SubHonor = inNode.Int32Value();
                                break;
                            case "Resource":
                                // Fills SubResource in place, keyed by each row's ID value,
                                // instead of assigning a new dictionary.
                                DataUtil.PareseDicNode(inNode, SubResource, "row", "ID");
                                break;
                            case "FuncItem":
                                SubItem = DataUtil.PareseArrayNode<IDCountData>(inNode, "row");
                                break;
                        }
                    }
                    break;

                case "Check":
                    foreach (var inNode in xml.Elements())
                    {
                        switch (inNode.Name.ToString())
                        {
                            case "Build":
                                // Build and Tech rows become arrays of ID and level pairs; if a
                                // child is absent, its array stays empty.
                                CheckBuild = DataUtil.PareseArrayNode<IDLevelData>(inNode, "row");
                                break;
                            case "Tech":
                                CheckTech = DataUtil.PareseArrayNode<IDLevelData>(inNode, "row");
                                break;
                        }
                    }
                    break;
                case "Able":
                    // Builds a new AbleDatas from the Able element itself, replacing the default
                    // empty instance.
                    this.Able = new AbleDatas(xml);
                    break;

            }
        }
    }
}
