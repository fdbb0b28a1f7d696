/*
 * Holds one mail message parsed from XML by element name. It turns the type text into MailType,
 * passes the title through ToNormal and converts the time to local.
 */
using System;
using System.Xml.Linq;

namespace Data.Classes {
    public class MailData : DataBase {
        public int ID;
        public MailType Type;
        public string Content;
        public string Sender;
        public int SendID;
        public string Recver;
        public int RecvID;
        public string Title;
        public string Body;
        public DateTime Time;
        public int Opr;
        public int Status;
        public string Params;

        public MailData()
        {
 
        }

        public MailData(XElement xml)
            : base(xml)
        {
        }

        public override void ParseNode(XElement xml)
        {
            switch (xml.Name.ToString())
            {
                case "ID": ID = xml.Int32Value(); break;
                case "Type":
                    try
                    {
                        // A name that is not a MailType member leaves Type unchanged, which for a
                        // new object is Unkwon, the zero member.
                        Type = (MailType)Enum.Parse(typeof(MailType), xml.StringValue());
                    }
                    catch (Exception) { }
                    break;
                case "Content": Content = xml.StringValue(); break;
                case "Sender": Sender = xml.StringValue(); break;
                case "SendID": SendID = xml.Int32Value(); break;
                case "Recver": Recver = xml.StringValue(); break;
                case "RecvID": RecvID = xml.Int32Value(); break;
                case "Title": Title = xml.StringValue().ToNormal(); break;
                case "Body": Body = xml.StringValue(); break;
                // DateTime.ToLocalTime treats an Unspecified time as UTC and leaves a value
                // already marked Local unchanged.
                case "Time": Time = xml.DateTimeValue().ToLocalTime(); break;
                case "Opr": Opr = xml.Int32Value(); break;
                // Status is kept as a plain int; StatusType below declares Read as 0 and Notread
                // as 1, but nothing in this class converts between them.
                case "Status": Status = xml.Int32Value(); break;
                case "Params": Params = xml.StringValue(); break;
            }
        }

        public enum StatusType
        {
            Read,
            Notread,
        }
        public enum MailType
        {
            Unkwon,
            User,
            Attack,
            AttackNpc, //打怪攻击采集等玩家信件
            SYS,    //系统
            Guild,   //公会
            Defend,  //被打怪攻击等玩家信件    

        }
    }
}
