/*
 * Holds one row of a hero ranking list, filled from XML element by element into plain fields, with
 * no derived values.
 */
using System.Xml.Linq;

namespace Data.Classes {
    public class HeroOrderData : DataBase {
        public int RoleID;
        public string RoleName;
        public int Level;
        public int OrderLevel;
        public int Quality;
        public int Class;
        public int HeroID;
        public string HeroName;
        public int Attack;
        public int Armor;
        public int Total;

        public HeroOrderData() {
        }

        public HeroOrderData(XElement xml)
            : base(xml) {
        }

        /// <summary>
        /// Names other than these eleven are ignored, and a field whose element never arrives keeps
        /// its default of 0 or null. Total is stored as sent and is not computed from Attack and
        /// Armor here.
        /// </summary>
        public override void ParseNode(XElement xml) {
            switch (xml.Name.ToString()) {
                case ("RoleID"): RoleID = xml.Int32Value(); break;
                case ("RoleName"): RoleName = xml.StringValue(); break;
                case ("Level"): Level = xml.Int32Value(); break;
                case ("OrderLevel"): OrderLevel = xml.Int32Value(); break;
                case ("Quality"): Quality = xml.Int32Value(); break;
                case ("Class"): Class = xml.Int32Value(); break;
                case ("HeroID"): HeroID = xml.Int32Value(); break;
                case ("HeroName"): HeroName = xml.StringValue(); break;
                case ("Attack"): Attack = xml.Int32Value(); break;
                case ("Armor"): Armor = xml.Int32Value(); break;
                case ("Total"): Total = xml.Int32Value(); break;
            }
        }
    }
}
