/*
 * Holds one user event record read from XML. DataBase.Parse passes each child element to
 * ParseNode, which fills the field with the matching name and ignores any other element. With only
 * a parameterless constructor, an instance starts empty and is filled by a later Parse call.
 */
using System;
using System.Xml.Linq;

namespace Data.Classes
{
    public class UserEventData : DataBase
    {
        #region Fields

        public int ID;
        /// <summary>
        /// 随机队列 - ID
        /// </summary>
        public int EventID;
        /// <summary>
        /// 随机队列 - 数据
        /// </summary>
        public string Data;
        /// <summary>
        /// 随机队列 - 时间
        /// </summary>
        public DateTime Time;
        /// <summary>
        /// 随机队列 - 状态
        /// </summary>
        public int Status;
        #endregion

        #region Constructors

        public UserEventData()
        {
        }
        #endregion
        

        #region Methods

        public override void ParseNode(XElement xml)
        {
           switch (xml.Name.ToString())
	       {
               case "ID":
                       ID = xml.Int32Value();
                       break;

               case "EventID":
                       EventID = xml.Int32Value();
                       break;

               case "Data":
                       Data = xml.StringValue();
                       break;

               case "Time":
                       // DateTime.Parse uses the current culture and throws FormatException on
                       // text it cannot read, which stops the remaining child elements from being
                       // parsed.
                       Time = DateTime.Parse( xml.StringValue());
                       break;
               
               case "Status":
                       Status =xml.Int32Value();
                       break;
	       }
        }
        #endregion
    }
}
