/*
 * Represents one guild member parsed from XML by element name. It derives a display label from the
 * rank number and supplies the sort order that GuildInfoData applies to its Member array.
 * CompareTo ranks members by rank, then by online status, then by last login.
 */
using System;
using System.Xml.Linq;

namespace Data.Classes {
    public class GuildMemberData : DataBase, IComparable<GuildMemberData> {
        public int RoleID;
        public string RoleName;
        public bool Sex;
        public string Head;
        public int Level;
        public string LevelName;
        public int Quality;
        public int Class;
        public int MainCityID;
        public string MainCityName;
        public int GuildID;
        public string GuildName;
        public int GuildRight;
        public int GuildExp;
        /// <summary>
        /// Stays "Member" when no GuildRight element arrives, which matches the default branch used
        /// for any rank other than 2 or 3.
        /// </summary>
        public string GuildRightStr = "Member";
        public DateTime LastLogin;
        public int Rep;
        public int Honor;
        public int TotalHonor;
        public int Fight;
        public int CityCount;
        public string MainMapName;
        public int MainMapID;
        public int OrderRep;
        public int OrderFight;
        public int OrderTotalHonor;
        public bool Online;

        public GuildMemberData() {

        }

        public GuildMemberData(XElement xml)
            : base(xml) {
        }

        public override void ParseNode(XElement xml) {
            switch (xml.Name.ToString()) {
                case ("RoleID"): RoleID = xml.Int32Value(); break;
                case ("RoleName"): RoleName = xml.StringValue(); break;
                case ("Sex"): Sex = xml.BooleanValue(); break;
                case ("Head"): Head = xml.StringValue(); break;
                case ("Level"): Level = xml.Int32Value(); break;
                case ("LevelName"): LevelName = xml.StringValue(); break;
                case ("Quality"): Quality = xml.Int32Value(); break;
                case ("Class"): Class = xml.Int32Value(); break;
                case ("MainCityID"): MainCityID = xml.Int32Value(); break;
                case ("MainCityName"): MainCityName = xml.StringValue(); break;
                case ("GuildID"): GuildID = xml.Int32Value(); break;
                case ("GuildName"): GuildName = xml.StringValue(); break;
                case ("GuildRight"):
                    GuildRight = xml.Int32Value();
                    // The label follows the number: 3 gives "Leader", 2 gives "Admin", and any
                    // other value, including 0 or a negative number, gives "Member". The label is
                    // set only here, so changing GuildRight later leaves it stale.
                    switch (GuildRight) {
                        case 3: GuildRightStr = "Leader"; break;
                        case 2: GuildRightStr = "Admin"; break;
                        default: GuildRightStr = "Member"; break;
                    }
                    break;
                case ("GuildExp"): GuildExp = xml.Int32Value(); break;
                // Stored as returned, with no time-zone conversion, unlike MailData, which
                // converts its time to local.
                case ("LastLogin"): LastLogin = xml.DateTimeValue(); break;
                case ("Rep"): Rep = xml.Int32Value(); break;
                case ("Honor"): Honor = xml.Int32Value(); break;
                case ("TotalHonor"): TotalHonor = xml.Int32Value(); break;
                case ("Fight"): Fight = xml.Int32Value(); break;
                case ("CityCount"): CityCount = xml.Int32Value(); break;
                case ("MainMapName"): MainMapName = xml.StringValue(); break;
                case ("MainMapID"): MainMapID = xml.Int32Value(); break;
                case ("OrderRep"): OrderRep = xml.Int32Value(); break;
                case ("OrderFight"): OrderFight = xml.Int32Value(); break;
                case ("OrderTotalHonor"): OrderTotalHonor = xml.Int32Value(); break;
                case ("Online"): Online = xml.BooleanValue(); break;
            }
        }

        /// <summary>
        /// Returns a negative number when this member should come first. A higher GuildRight always
        /// wins; for example, this at 3 against other at 1 gives 1 - 3 = -2, so this sorts ahead.
        /// </summary>
        public int CompareTo(GuildMemberData other) {
            if (other.GuildRight == GuildRight) {
                // Within the same rank and online status, comparing other's time against this one
                // puts the most recent LastLogin first: if this member logged in later, the result
                // is negative.
                if (other.Online == Online) {
                    // Equal login times return 0, so such members compare as equal.
                    return other.LastLogin.CompareTo(LastLogin);
                }
                else {
                    // Online members come before offline members of the same rank.
                    return Online ? -1 : 1;
                }
            }
            else {
                return other.GuildRight - GuildRight;
            }
        }
    }
}
