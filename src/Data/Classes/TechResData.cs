/*
 * Holds one technology definition, read from XML by ParseNode: ID, name, description, class,
 * maximum level and its RelationData rows.
 */
using System.Xml.Linq;

namespace Data.Classes
{
    /// <summary>
    /// 科技资源数据
    /// </summary>
    public class TechResData : DataBase
    {
        public int ResID;
        public string Name = string.Empty;
        public string Desc = string.Empty;
        public int Class;
        public int MaxLevel;
        /// <summary>
        /// Unlike the string fields, this starts as null and is set only when a Relation element is
        /// parsed, so a tech without one has no array.
        /// </summary>
        public RelationData[] Relation;

        public TechResData() : base() { }

        public override void ParseNode(System.Xml.Linq.XElement xml)
        {
            switch (xml.Name.ToString())
            {
                case "ResID":
                    ResID = xml.Int32Value();
                    break;
                case "Name":
                    Name = xml.StringValue();
                    break;
                case "Desc":
                    Desc = xml.StringValue();
                    break;
                case "Class":
                    Class = xml.Int32Value();
                    break;
                case "MaxLevel":
                    MaxLevel = xml.Int32Value();
                    break;
                case "Relation":
                    // Each row child of Relation becomes one RelationData, in document order.
                    Relation = DataUtil.PareseArrayNode<RelationData>(xml, "row");
                    break;
            }
        }
    }
}
