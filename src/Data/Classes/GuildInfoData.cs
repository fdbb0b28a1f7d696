/*
 * Holds a guild's profile read from XML. Each child element handed to ParseNode is matched by name
 * into a field. List elements such as Items, Member and the friend and enemy lists are built from
 * their "row" children, and the LevelUp element is parsed into the nested LevelUpData. After the
 * base parse, Parse sorts Member using GuildMemberData's ordering. Array fields start empty and
 * LevelUp starts as a blank instance, so a missing element never leaves one of them null.
 */
using System;
using System.Xml.Linq;

namespace Data.Classes {
    public class GuildInfoData : DataBase {
        public int GuildID;
        public string Name;
        public string Desc;
        public string Image;
        public string Notice;
        public int MasterID;
        public string Master;
        public int Class;
        public int Level;
        public LevelUpData LevelUp = new LevelUpData();
        public int Money;
        public IDCountData[] Items = new IDCountData[0];
        public int Tax;
        public int NowCount;
        public int MaxCount;
        public int Exp;
        public int Rep;
        public int Order;
        /// <summary>
        /// Friend and enemy guilds reuse this same class, so each row is matched against the full
        /// set of guild element names.
        /// </summary>
        public GuildInfoData[] GuildFriendData = new GuildInfoData[0];
        public GuildInfoData[] GuildEnemy = new GuildInfoData[0];
        public GuildMemberData[] Member = new GuildMemberData[0];

        public GuildInfoData() {

        }

        public GuildInfoData(XElement xml)
            : base(xml) {
        }

        public override void Parse(XElement xml) {
            base.Parse(xml);
            // Runs after every element has been read, so Member is already in its final form. The
            // result puts the highest GuildRight first, then online before offline, then the most
            // recent LastLogin; for example, members with rights 2 and 3 end up with the 3 first.
            Array.Sort(Member);
        }

        public override void ParseNode(XElement xml) {
            // Element names not listed here are ignored, and the matching field keeps its current
            // value.
            switch (xml.Name.ToString()) {
                case ("GuildID"): GuildID = xml.Int32Value(); break;
                case ("Name"): Name = xml.StringValue(); break;
                case ("Desc"): Desc = xml.StringValue(); break;
                case ("Image"): Image = xml.StringValue(); break;
                case ("Notice"): Notice = xml.StringValue(); break;
                case ("MasterID"): MasterID = xml.Int32Value(); break;
                case ("Master"): Master = xml.StringValue(); break;
                case ("Class"): Class = xml.Int32Value(); break;
                case ("Level"): Level = xml.Int32Value(); break;
                case ("Money"): Money = xml.Int32Value(); break;

                case ("Items"): Items = DataUtil.PareseArrayNode<IDCountData>(xml, "row"); break;
                case ("Tax"): Tax = xml.Int32Value(); break;
                case ("NowCount"): NowCount = xml.Int32Value(); break;
                case ("MaxCount"): MaxCount = xml.Int32Value(); break;
                case ("LevelUp"): LevelUp = new LevelUpData(xml); break;
                case ("Exp"): Exp = xml.Int32Value(); break;
                case ("Rep"): Rep = xml.Int32Value(); break;
                case ("Order"): Order = xml.Int32Value(); break;
                case "GuildFriendData": GuildFriendData = DataUtil.PareseArrayNode<GuildInfoData>(xml, "row"); break;
                case "GuildEnemy": GuildEnemy = DataUtil.PareseArrayNode<GuildInfoData>(xml, "row"); break;
                case ("Member"): Member = DataUtil.PareseArrayNode<GuildMemberData>(xml, "row"); break;
            }
        }

        /// <summary>
        /// Reads only Money and Items from the LevelUp element and ignores its other children.
        /// </summary>
        public class LevelUpData : DataBase {
            public int Money;
            public IDCountData[] Items = new IDCountData[0];

            public LevelUpData() {
            }
            public LevelUpData(XElement xml)
                : base(xml) {
            }

            public override void ParseNode(XElement xml) {
                switch (xml.Name.ToString()) {
                    case ("Money"): Money = xml.Int32Value(); break;
                    case ("Items"): Items = DataUtil.PareseArrayNode<IDCountData>(xml, "row"); break;
                }
            }
        }
    }
}
