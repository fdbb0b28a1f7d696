/*
 * Holds the result settings for one event ID, read from XML by DataBase.Parse one recognised child
 * element at a time. Unmatched elements are ignored.
 */
using System.Xml.Linq;

namespace Data.Classes
{
    public class UserEventResData : DataBase
    {
        #region Fields

        public int EventID;
        /// <summary>
        /// 胜利结果提示
        /// </summary>
        public string Hint;

        /// <summary>
        /// 分享权限控制
        /// alliance
        /// </summary>
        public string Share;

        /// <summary>
        /// 分享得分
        /// </summary>
        public int Point;

        #endregion

        #region Constructors

        public UserEventResData()
        {
        }
        #endregion
        

        #region Methods

        public override void ParseNode(XElement xml)
        {
           switch (xml.Name.ToString())
	       {
               case "EventID":
                       this.EventID = xml.Int32Value();
                       break;
               case "Hint":
                       // Only Hint goes through ToNormal before it is stored. The other strings
                       // are kept exactly as read.
                       Hint =  xml.StringValue().ToNormal();
                       break;
                case "Share":
                       Share =  xml.StringValue();
                       break;
                 case "Point":
                       Point =  xml.Int32Value();
                       break;

           }
        }
        #endregion
    }
}
