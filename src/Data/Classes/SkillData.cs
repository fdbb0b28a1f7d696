/*
 * Represents one skill slot a character holds, read from XML, and links it to shared skill
 * definition data. ParseNode fills the slot fields, and ResData then looks up the matching
 * SkillResData by ResID in the environment's SkillRes table.
 */
using System.Xml.Linq;

namespace Data.Classes
{
    /// <summary>
    /// 专家技能数据
    /// </summary>
    public class SkillData : DataBase
    {
        /// <summary>
        /// 所在位置
        /// </summary>
        public int Position;
        /// <summary>
        /// 资源ID
        /// </summary>
        public int ResID;
        /// <summary>
        /// 星级
        /// </summary>
        public int StarLev;
        /// <summary>
        /// 品质
        /// </summary>
        public int Quality;
        /// <summary>
        /// 装备类型
        /// </summary>
        public int EquipType;

        public SkillData() : base() { }
        public SkillData(XElement xml) : base(xml) { }
        private SkillResData _resData;

        /// <summary>
        /// The definition is looked up lazily and cached once found. While no entry exists, it
        /// returns null and retries on the next read. Once a value is cached, a later change to
        /// ResID does not refresh it.
        /// </summary>
        public SkillResData ResData
        {
            get
            {
                if (_resData == null)
                {
                    GameData.gameData.envData.SkillRes.TryGetValue(ResID, out _resData);
                }
                return _resData;
            }
        }

        public override void ParseNode(System.Xml.Linq.XElement xml)
        {
            switch (xml.Name.ToString())
            {
                case "Position":
                    Position = xml.Int32Value();
                    break;
                case "ResID":
                    ResID = xml.Int32Value();
                    break;
                case "StarLev":
                    StarLev = xml.Int32Value();
                    break;
                case "Quality":
                    Quality = xml.Int32Value();
                    break;
                case "EquipType":
                    EquipType = xml.Int32Value();
                    break;
            }
        }
    }
}
