/*
 * Holds one tutorial entry, read from the ResID and Desc child elements: its resource ID and
 * description text. Desc stays empty if that element is absent.
 */
using System.Xml.Linq;

namespace Data.Classes
{
    public class TutorialResData : DataBase
    {
        public int ResID;
        public string Desc = string.Empty;

        public TutorialResData() : base() { }

        public override void ParseNode(System.Xml.Linq.XElement xml)
        {
            switch (xml.Name.ToString())
            {
                case "ResID":
                    ResID = xml.Int32Value();
                    break;
                case "Desc":
                    Desc = xml.StringValue();
                    break;
            }
        }
    }
}
