/*
 * Holds one ranked entry of a guild list, filled from XML by element name into plain fields.
 */
using System.Xml.Linq;

namespace Data.Classes {
    public class GuildOrderData : DataBase {
        public int GuildID;
        public string GuildName;
        public string Master;
        public int Exp;
        public int Class;
        public int NowCount;
        public int MaxCount;
        public int Order;

        public GuildOrderData() {
        }

        public GuildOrderData(XElement xml)
            : base(xml) {
        }

        public override void ParseNode(XElement xml) {
            switch (xml.Name.ToString()) {
                case ("GuildID"): GuildID = xml.Int32Value(); break;
                // Both "Name" and "GuildName" write GuildName, so if both elements appear,
                // whichever is handled last decides the value.
                case ("Name"): GuildName = xml.StringValue(); break;
                case ("Master"): Master = xml.StringValue(); break;
                case ("Exp"): Exp = xml.Int32Value(); break;
                case ("Class"): Class = xml.Int32Value(); break;
                // MaxCount and NowCount are stored as sent; nothing checks that NowCount stays
                // within MaxCount.
                case ("MaxCount"): MaxCount = xml.Int32Value(); break;
                case ("NowCount"): NowCount = xml.Int32Value(); break;
                case ("GuildName"): GuildName = xml.StringValue(); break;
                case ("Order"): Order = xml.Int32Value(); break;
            }
        }

    }
}
