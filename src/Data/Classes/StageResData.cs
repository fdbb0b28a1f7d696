/*
 * Holds the ID and name of one stage resource, read from the ID and Name child elements of its XML
 * node. Other elements are ignored, and absent ones leave ID at 0 and Name null.
 */
using System.Xml.Linq;

namespace Data.Classes
{
    /// <summary>
    /// 章节资源数据
    /// </summary>
    public class StageResData : DataBase
    {

        /// <summary>
        /// 资源ID
        /// </summary>
        public int ID;

        /// <summary>
        /// 名字
        /// </summary>
        public string Name;

        public StageResData() : base() { }
        public StageResData(XElement xml) : base(xml) { }

        public override void ParseNode(System.Xml.Linq.XElement xml)
        {
            switch (xml.Name.ToString())
            {
                case "ID":
                    ID = xml.Int32Value();
                    break;
                case "Name":
                    Name = xml.StringValue();
                    break;

            }
        }
    }
}
