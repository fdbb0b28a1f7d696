/*
 * Holds one stage's ID, name and demons keyed by ID, read from XML; ParseNode fills DemonDatas
 * from the row children of the Demon element.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Data.Classes
{
    public class StageData : DataBase
    {
        /// <summary>
        /// 资源ID
        /// </summary>
        public int StageID;

        /// <summary>
        /// 名字
        /// </summary>
        public string Name;

        public Dictionary<int, DemonData> DemonDatas = new Dictionary<int, DemonData>();

        public StageData() : base() { }
        public StageData(XElement xml) : base(xml) { }

        public override void ParseNode(System.Xml.Linq.XElement xml)
        {
            switch (xml.Name.ToString())
            {
                case "StageID":
                    StageID = xml.Int32Value();
                    break;
                case "Name":
                    Name = xml.StringValue();
                    break;
                case "Demon":
                    // Adds into the existing dictionary, keyed by each row's ID, instead of
                    // replacing it.
                    DataUtil.PareseDicNode(xml, DemonDatas, "row", "ID");
                    break;

            }
        }
    }
}
