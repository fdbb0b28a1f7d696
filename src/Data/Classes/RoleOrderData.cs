/*
 * Holds one role's entry in a ranked list: identity, level, quality, class, guild, and reputation
 * and honor totals with their Order-prefixed counterparts. ParseNode copies each recognised child
 * element into the field of the same name and ignores unknown elements. Elements missing from the
 * XML leave numbers at 0 and strings at null. No field is derived, so the object is a plain record
 * filled entirely from the XML.
 */
using System.Xml.Linq;

namespace Data.Classes
{
    public class RoleOrderData : DataBase
    {
        public int RoleID;
        public string RoleName;
        public int Level;
        public string LevelName;
        public int Quality;
        public int Class;
        public int GuildID;
        public string GuildName;
        /// <summary>
        /// Rep and TotalHonor each have an Order-prefixed partner that is read from its own
        /// element; neither is computed from the other here.
        /// </summary>
        public int Rep;
        public int OrderRep;
        public int TotalHonor;
        public int OrderTotalHonor;

        public RoleOrderData() : base() { }
        public RoleOrderData(XElement xml) : base(xml) { }

        public override void ParseNode(System.Xml.Linq.XElement xml)
        {
            switch (xml.Name.ToString())
            {
                case "RoleID":
                    RoleID = xml.Int32Value();
                    break;
                case "RoleName":
                    RoleName = xml.StringValue();
                    break;
                case "Level":
                    Level = xml.Int32Value();
                    break;
                case "LevelName":
                    LevelName = xml.StringValue();
                    break;
                case "Quality":
                    Quality = xml.Int32Value();
                    break;
                case "Class":
                    Class = xml.Int32Value();
                    break;
                case "GuildID":
                    GuildID = xml.Int32Value();
                    break;
                case "GuildName":
                    GuildName = xml.StringValue();
                    break;
                case "Rep":
                    Rep = xml.Int32Value();
                    break;
                case "OrderRep":
                    OrderRep = xml.Int32Value();
                    break;
                case "TotalHonor":
                    TotalHonor = xml.Int32Value();
                    break;
                case "OrderTotalHonor":
                    OrderTotalHonor = xml.Int32Value();
                    break;

            }
        }
    }
}
