/*
 * Describes one feature and the point cost it requires, read from XML. FuncIDs lists the feature
 * keys, and ParseNode maps the FuncID, Point and Desc child elements onto fields while ignoring
 * any other element.
 */
using System;
using System.Xml.Linq;

namespace Data.Classes
{
    /// <summary>
    /// 玩法所需积分
    /// </summary>
    public class PointFuncData : DataBase
    {
        /// <summary>
        /// Values are parsed by member name, so names must match the FuncID strings in the data;
        /// member order only matters if the XML gives a number instead of a name.
        /// </summary>
        public enum FuncIDs
        {
            Test,
            //英雄玩法
            Hero_Refresh,
            Hero_Rename,
            Hero_ResetPoint,
            Hero_MoreUnitGrid,
            Hero_MoreFormationGrid,
            Hero_MoreSkillGrid,
            Hero_Training,
            Hero_Money,
            //城市玩法
            City_Open,
            City_More,
            Build_Complete,
            Build_More,
            Unit_Complete,
            Tech_Complete,

            Material_Buy,
            //RES
            Res_Collect,
            Res_Delay,
            Res_Reduce,
            AP_Recover,
            //World
            War_MarchTimeHalf,
            War_MarchTimeDelay,
            War_No,
            War_Encircle,
            War_SpyPlayer,
            War_SpyCity,
            War_SpyArmy,
            Buy_WorldChat,
            Arena_ClearCD,
            MoreResource,
            CrystalApply,
            AP_RecoverComfirm,
            Equip_Replenish,
            Charge_Give,
        }
        // 玩法
        public FuncIDs FuncID;
        // 积分
        public int Point;
        // 描述
        public string Desc;

        public PointFuncData() : base() { }
        public PointFuncData(XElement xml) : base(xml) { }

        public override void ParseNode(System.Xml.Linq.XElement xml)
        {
            switch (xml.Name.ToString())
            {
                case "FuncID":
                    try
                    {
                        // Matching ignores case, so "hero_rename" yields Hero_Rename. An unknown
                        // name is swallowed and FuncID keeps its previous value, which is Test on
                        // a fresh object.
                        FuncID = (FuncIDs)Enum.Parse(typeof(FuncIDs), xml.StringValue(), true);
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "Point":
                    Point = xml.Int32Value();
                    break;
                case "Desc":
                    Desc = xml.StringValue();
                    break;

            }
        }
    }
}
